using RenraVel.ViewModels;

namespace RenraVel.Views;

/// <summary>
/// The lessons the user has published, with their visibility and sharing.
/// </summary>
public partial class MyPublishedPage : ContentPage
{
    public MyPublishedPage(MyPublishedViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Every appearance reloads the list, so visibility or share changes made elsewhere show.
        if (BindingContext is MyPublishedViewModel vm)
            await vm.LoadAsync();
    }
}
