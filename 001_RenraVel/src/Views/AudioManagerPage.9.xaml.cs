/*
 * Shows an options popup for the bound audio view model and runs the command that matches the
 * label the popup returns.
 */
using CommunityToolkit.Maui.Extensions;
using RenraVel.Services;
using RenraVel.ViewModels;

namespace RenraVel.Views;

public partial class AudioManagerPage : ContentPage
{
    private async void OnMorePopupButtonClicked(object? sender, EventArgs e)
    {
        if (BindingContext is not AudioManagerViewModel vm)
        {
            return;
        }

        var popup = new AudioOptionsPopup(vm);
        var popupResult = await MainThread.InvokeOnMainThreadAsync(() => this.ShowPopupAsync(popup));
        // A popup closed without choosing an option returns no string, so nothing runs.
        if (popupResult is not string command)
        {
            return;
        }

        switch (command)
        {
            // Download and delete act on the view model's current item, while play toggles
            // playback without a parameter.
            case AudioOptionsPopup.DownloadLabel:
                await vm.DownloadAudioCommand.ExecuteAsync(vm.CurrentItem);
                break;
            case AudioOptionsPopup.DeleteLabel:
                await vm.DeleteAudioCommand.ExecuteAsync(vm.CurrentItem);
                break;
            case AudioOptionsPopup.PlayLabel:
                await vm.PlayPauseCommand.ExecuteAsync(null);
                break;
        }
    }
}
