/*
 * Wraps a Playlist entity for a tree view. It recursively builds a child view model for each
 * sub-playlist and copies the name into an observable property.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Zalrator.Domain.Entities;
using System.Collections.ObjectModel;

namespace RenraVel.ViewModels;

public partial class PlaylistViewModel : ObservableObject
{
    public Playlist Playlist { get; }

    [ObservableProperty] bool isSelected;

    public PlaylistViewModel(Playlist playlist)
    {
        Playlist = playlist;
        Name = playlist.Name;
        // A null SubPlaylists yields an empty collection, and the tree built here is as deep as
        // the entity's own nesting.
        SubPlaylists = new ObservableCollection<PlaylistViewModel>(
            playlist.SubPlaylists?.Select(sp => new PlaylistViewModel(sp)) ?? Array.Empty<PlaylistViewModel>()
        );

        // Writes an empty list into the entity itself, so later code can add audio files without a
        // null check.
        if (Playlist.AudioFiles == null)
            Playlist.AudioFiles = new List<AudioFileItem>();
    }

    // Observable, so a renamed playlist shows its new name at once.
    [ObservableProperty] string name;
    /// <summary>
    /// The collection is filled once here and is not kept in step with later changes to
    /// Playlist.SubPlaylists.
    /// </summary>
    public ObservableCollection<PlaylistViewModel> SubPlaylists { get; set; }
}
