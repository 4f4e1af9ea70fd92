using CommunityToolkit.Maui.Views;
using RenraVel.ViewModels;

namespace RenraVel.Views;

/// <summary>
/// More actions for the current audio file of AudioManagerPage. Closing returns the chosen label;
/// the page runs the matching command.
/// </summary>
public partial class AudioOptionsPopup : Popup
{
    public const string PlayLabel = "⏯️ 播放 / 暫停";
    public const string DownloadLabel = "⬇️ 下載";
    public const string DeleteLabel = "🗑 刪除";

    public AudioOptionsPopup(AudioManagerViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
        PlayButton.Text = PlayLabel;
        DownloadButton.Text = DownloadLabel;
        DeleteButton.Text = DeleteLabel;
    }

    private async void OnOptionClicked(object? sender, EventArgs e)
    {
        if (sender is Button button)
            await CloseAsync(button.Text);
    }

    private async void OnCancelClicked(object? sender, EventArgs e) => await CloseAsync();
}
