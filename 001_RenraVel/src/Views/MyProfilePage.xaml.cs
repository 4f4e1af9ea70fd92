using RenraVel.ViewModels;

namespace RenraVel.Views;

public partial class MyProfilePage : ContentPage
{
    public MyProfilePage(MyProfileViewModel vm)
    {
        InitializeComponent();
        // OnAppearing only loads the profile while the binding context is still this view model.
        BindingContext = vm;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();

        if (BindingContext is MyProfileViewModel vm)
        {
            // This runs on every appearance, so the profile of user 1 reloads after returning from
            // either language list.
            await vm.LoadAsync(1);
        }
    }

    async void OnTargetClicked(object sender, EventArgs e) =>
        await Shell.Current.GoToAsync("/TargetLanguageListPage");

    async void OnNativeClicked(object sender, EventArgs e) =>
        await Shell.Current.GoToAsync("/NativeLanguageListPage");
}
