using CommunityToolkit.Maui.Views;
using RenraVel.ViewModels;

namespace RenraVel.Views;

/// <summary>
/// AudioManagerPage's settings popup: pick the playlist the page shows, or fetch an audio file by
/// URL into it. It works on the page's view model, so the page follows at once.
/// </summary>
public partial class PlaylistPopup : Popup
{
    public PlaylistPopup(AudioManagerViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }

    private async void OnCloseClicked(object? sender, EventArgs e) => await CloseAsync();
}
