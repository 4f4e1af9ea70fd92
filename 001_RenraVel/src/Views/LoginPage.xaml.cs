/*
 * Login page that binds a LoginViewModel, taken from the app's service provider or passed in.
 */
using RenraVel.ViewModels;

namespace RenraVel.Views; 

public partial class LoginPage : ContentPage {
    /// <summary>
    /// GetRequiredService throws if LoginViewModel was never registered.
    /// </summary>
    public LoginPage() : this(App._serviceProvider.GetRequiredService<LoginViewModel>()) { }
    public LoginPage(LoginViewModel vm) {
        InitializeComponent();
        BindingContext = vm;
    }
}
