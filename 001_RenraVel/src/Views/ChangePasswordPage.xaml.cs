/*
 * Shows the change-password page, bound to its injected view model.
 */
using RenraVel.ViewModels;

namespace RenraVel.Views;

public partial class ChangePasswordPage : ContentPage
{
    public ChangePasswordPage(ChangePasswordViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
