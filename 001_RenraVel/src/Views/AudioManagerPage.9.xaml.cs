using CommunityToolkit.Maui.Views;
using RenraVel.Services;
using RenraVel.ViewModels;

namespace RenraVel.Views;

public partial class AudioManagerPage : ContentPage
{
    public AudioManagerPage(AudioManagerViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        // Fire-and-forget so OnAppearing returns at once; exceptions from the view model's
        // InitializeAsync are not observed here, and it runs again on every appearance.
        _ = InitializeAsync();
    }

    private async Task InitializeAsync()
    {
        if (BindingContext is AudioManagerViewModel vm)
        {
            await vm.InitializeAsync();
        }
    }

    private async void OnMorePopupButtonClicked(object? sender, EventArgs e)
    {
        if (BindingContext is not AudioManagerViewModel vm)
        {
            return;
        }

        var popup = new AudioOptionsPopup(vm);
        // Any result that is not a string, such as a popup dismissed without choosing, ends the
        // handler with no action.
        var popupResult = await MainThread.InvokeOnMainThreadAsync(() => this.ShowPopupAsync(popup));
        if (popupResult is not string command)
        {
            return;
        }

        // Labels not matched below fall through and do nothing; the popup's label constants are
        // the command keys, so renaming one changes which case runs.
        switch (command)
        {
            case AudioOptionsPopup.DownloadLabel:
                await vm.DownloadAudioCommand.ExecuteAsync(null);
                break;
            case AudioOptionsPopup.AddTextLabel:
                await vm.AddTextCommand.ExecuteAsync(null);
                break;
            case AudioOptionsPopup.UploadLabel:
                await vm.UploadAudioFilesCommand.ExecuteAsync(null);
                break;
            case AudioOptionsPopup.DeleteLabel:
                await vm.DeleteSelectedAudioCommand.ExecuteAsync(null);
                break;
            case AudioOptionsPopup.SelectAllLabel:
                vm.ToggleSelectAllFilteredAudio();
                break;
            case AudioOptionsPopup.PlayLabel:
                await vm.TogglePlayStopForAllSelectedAudio();
                break;
            case AudioOptionsPopup.ManageLabel:
                await vm.OpenSelectedAudioManageCommand.ExecuteAsync(null);
                break;
            case AudioOptionsPopup.MergeLabel:
                await vm.BuildMergedAudioCommand.ExecuteAsync(null);
                break;
        }
    }

    /// <summary>
    /// Leaving the merge name entry closes the merge dialog; the null check covers a dialog that
    /// isn't present.
    /// </summary>
    private void OnMergeDialogEntryLostFocus(object? sender, FocusEventArgs e)
    {
        ToMergeDialog?.Hide();
    }
}
