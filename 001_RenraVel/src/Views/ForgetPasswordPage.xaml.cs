using RenraVel.ViewModels;
using Microsoft.Maui.Controls;

namespace RenraVel.Views;

/// <summary>
/// Forget Password page — send email with reset code/link, then enter code + new password here, then Reset.
/// </summary>
public partial class ForgetPasswordPage : ContentPage
{
    /// <summary>
    /// The view model is supplied by the caller, usually through dependency injection.
    /// </summary>
    public ForgetPasswordPage(ForgetPasswordViewModel vm)
    {
        InitializeComponent();
        // The view model is the binding source for every {Binding} in the XAML, so it must be set
        // for the page to show data.
        BindingContext = vm;
    }
}
