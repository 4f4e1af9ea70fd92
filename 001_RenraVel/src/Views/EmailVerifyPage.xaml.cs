/*
 * Builds the page's XAML layout, then binds it to the view model passed in.
 */
using RenraVel.ViewModels;

namespace RenraVel.Views;

public partial class EmailVerifyPage : ContentPage
{
    public EmailVerifyPage(EmailVerifyViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
