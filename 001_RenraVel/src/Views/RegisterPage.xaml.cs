using RenraVel.ViewModels;

namespace RenraVel.Views;

public partial class RegisterPage : ContentPage
{
    private readonly RegisterViewModel _vm;

    public RegisterPage(RegisterViewModel vm)
    {
        InitializeComponent();
        _vm = vm;
        BindingContext = vm;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // The view model counts "sign_up_start" once, however often the page appears.
        _vm.TrackSignUpStart();
    }
}
