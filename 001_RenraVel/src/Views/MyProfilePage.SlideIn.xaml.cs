/*
 * Runs SlideInFromLeftAsync on the shell's current page each time this page appears.
 */
using RenraVel.Services;
using RenraVel.ViewModels;

namespace RenraVel.Views;

public partial class MyProfilePage : ContentPage
{
    protected override async void OnAppearing()
    {
        await Shell.Current.CurrentPage?.SlideInFromLeftAsync();
    }
}
