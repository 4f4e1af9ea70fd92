/*
 * Shows playlists through its view model, opens a playlist popup whenever the view model raises
 * its request event, and reloads the playlists each time the page appears.
 */
namespace RenraVel.Views;

using RenraVel.ViewModels;
using CommunityToolkit.Maui.Extensions;

public partial class AudioManagerPage : ContentPage
{
    // The page's view model; the playlist handlers act through it.
    private readonly AudioManagerViewModel _vm;

    public AudioManagerPage(AudioManagerViewModel vm)
    {
        InitializeComponent();

        BindingContext = vm;
        _vm = vm;

        vm.RequestShowPlaylistPopup += async (_, __) =>
        {
            // Each request builds a new popup that shares this page's view model.
            await this.ShowPopupAsync(new PlaylistPopup(vm));
        };
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // If the binding context has since been replaced by another type, nothing is loaded.
        if (BindingContext is AudioManagerViewModel vm)
        await vm.LoadPlaylists();
    }
}
