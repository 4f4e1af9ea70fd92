namespace RenraVel.Views;

/// <summary>
/// Audio Manager page with file management and playback functionality.
/// </summary>
public partial class AudioManagerPage : ContentPage
{
    public AudioManagerPage()
    {
        // Builds both layouts from XAML; OnIdiom decides which one is visible.
        InitializeComponent();
    }
}
