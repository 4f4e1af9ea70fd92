/*
 * Wraps an AudioFileItem for UI binding, passing through its name and path and adding selection
 * and playing flags.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Zalrator.Domain.Entities;

namespace RenraVel.ViewModels;

public partial class AudioFileItemViewModel : ObservableObject
{
    public AudioFileItem AudioFile { get; }

    /// <summary>
    /// The toolkit generates public IsSelected and IsPlaying properties that raise change
    /// notifications.
    /// </summary>
    [ObservableProperty]
    private bool isSelected;

    [ObservableProperty]
    private bool isPlaying;

    public AudioFileItemViewModel(AudioFileItem item)
    {
        AudioFile = item;
    }

    public string Name => AudioFile.Name;

    public string FilePath => AudioFile.FilePath;
}
