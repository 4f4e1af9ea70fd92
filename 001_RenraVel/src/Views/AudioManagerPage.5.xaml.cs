using RenraVel.ViewModels;

namespace RenraVel.Views;

public partial class AudioManagerPage : ContentPage
{
    private void PlaylistView_Loaded(object? sender, EventArgs e)
    {
        HookupTrackSwiping();
    }

    // ---------- Playlist CRUD ----------

    private async void OnAddPlaylistClick(object? sender, EventArgs e)
    {
        string result = await DisplayPromptAsync(
            "Ny spilleliste",
            "Navn på den nye spillelisten:",
            "Opret",
            "Annuller",
            placeholder: "Spilleliste 1",
            maxLength: 80,
            keyboard: Keyboard.Text);

        // The prompt returns null on cancel. Blank names are ignored and the rest are trimmed
        // before saving.
        if (string.IsNullOrWhiteSpace(result))
        {
            return;
        }

        Guard(async () => await _vm.AddPlaylistAsync(result.Trim()));
    }

    private async void OnAddChildPlaylistClick(object? sender, EventArgs e)
    {
        // Only a button whose binding context is a playlist row can add a sub-playlist. Other
        // senders are ignored.
        if (sender is not Button { BindingContext: PlaylistViewModel parent })
        {
            return;
        }

        bool ok = await DisplayAlert(
            "Opret underspilleliste",
            $"Vil du oprette en underspilleliste under '{parent.Name}'?",
            "Ja",
            "Nej");
        if (!ok)
        {
            return;
        }

        string childName = await DisplayPromptAsync(
            "Underspilleliste",
            $"Navn på underspillelisten (under '{parent.Name}'):",
            "Opret",
            "Annuller",
            placeholder: "Spilleliste 1",
            maxLength: 80,
            keyboard: Keyboard.Text);

        if (string.IsNullOrWhiteSpace(childName))
        {
            return;
        }

        Guard(async () => await _vm.AddChildPlaylistAsync(parent, childName.Trim()));
    }

    private async void OnDeletePlaylistClick(object? sender, EventArgs e)
    {
        if (sender is not Button { BindingContext: PlaylistViewModel pl })
        {
            return;
        }

        bool accepted = await DisplayAlertAsync(
            "Bekræft sletning",
            $"Slet spilleliste '{pl.Name}' og alle underlister? Sangene slettes ikke.",
            "Slet",
            "Annuller");
        if (!accepted)
        {
            return;
        }

        Guard(async () => await _vm.DeletePlaylistAsync(pl));
    }

    private async void OnRenamePlaylistClick(object? sender, TappedEventArgs e)
    {        
        // The tap parameter must be a PlaylistViewModel, otherwise the cast throws.
        await RenamePlaylistAsync((PlaylistViewModel)e.Parameter);
    }

    private async Task RenamePlaylistAsync(PlaylistViewModel pl)
    {
        string result = await DisplayPromptAsync(
            "Omdøb spilleliste",
            $"Nyt navn til '{pl.Name}':",
            "Omdøb",
            "Annuller",
            initialValue: pl.Name,
            maxLength: 80,
            keyboard: Keyboard.Text);

        if (string.IsNullOrWhiteSpace(result))
        {
            return;
        }

        Guard(async () => await _vm.RenamePlaylistAsync(pl, result.Trim()));
    }

    private static void Guard(Func<Task> action)
    {
        // The operation runs on the thread pool and any exception it throws is discarded. Callers
        // return before it finishes.
        Task.Run(async () =>
        {
            try { await action(); }
            catch (Exception) { }
        });
    }

    private async void OnMoveTrackClick(object? sender, EventArgs e)
    {
        if (sender == null || ((Button)sender).BindingContext is not TrackViewModel { Playlist: PlaylistViewModel from } vm)
        {
            return;
        }

        // Null means the sheet was dismissed. Otherwise the result is a playlist name or the
        // cancel button text.
        string? destName = await DisplayActionSheetAsync("Flyt sang til:", "Annuller", null, GetPlaylistsRecursive());
        if (destName == null || destName == "Annuller")
        {
            return;
        }

        // Top-level playlists are checked first, then a depth-first search. With duplicate names
        // the first match wins, and an unmatched name throws.
        var to = _vm.Playlists.FirstOrDefault(p => p.Name == destName) ?? FindPlaylist(_vm.Playlists, destName) ?? throw new Exception("Playlist not found");

        Guard(async () => await _vm.MoveTrackAsync(vm, from, to));
    }

    /// <summary>
    /// Pre-order depth-first search: a playlist is checked before its sub-playlists. Returns null
    /// when no name matches.
    /// </summary>
    private static PlaylistViewModel? FindPlaylist(IEnumerable<PlaylistViewModel> playlists, string name)
    {
        foreach (PlaylistViewModel playlist in playlists)
        {
            if (playlist.Name == name)
            {
                return playlist;
            }

            PlaylistViewModel? found = FindPlaylist(playlist.SubPlaylists, name);
            if (found != null)
            {
                return found;
            }
        }

        return null;
    }

    private string[] GetPlaylistsRecursive()
    {
        // Top-level names come first, then each top-level playlist's descendants. Example: A
        // containing A1 (containing A1a), plus B, gives A, B, A1, A1a.
        List<string> names = [.. _vm.Playlists.Select(x => x.Name)];
        foreach (PlaylistViewModel playlist in _vm.Playlists)
        {
            names.AddRange(GetPlaylistsRecursive(playlist));
        }

        return [.. names];
    }

    private string[] GetPlaylistsRecursive(PlaylistViewModel parent)
    {
        List<string> names = [.. parent.SubPlaylists.Select(x => x.Name)];
        foreach (PlaylistViewModel playlist in parent.SubPlaylists)
        {
            names.AddRange(GetPlaylistsRecursive(playlist));
        }

        return [.. names];
    }

    private async void OnDeleteTrackClick(object? sender, EventArgs e)
    {
        if (sender is not Button { BindingContext: TrackViewModel tvm })
        {
            return;
        }

        bool accepted = await DisplayAlertAsync(
            "Slet sang",
            $"Slet sang '{tvm.Name}' fra databasen? Filen bliver ikke slettet fra disk.",
            "Slet",
            "Annuller");
        if (!accepted)
        {
            return;
        }

        // Hover and selection are cleared first so neither keeps pointing at the removed track.
        if (_vm.HoveredTrack == tvm)
        {
            _vm.HoveredTrack = null;
        }
        if (_vm.SelectedTrack == tvm)
        {
            _vm.SelectedTrack = null;
        }

        // The hovered playlist must be set here. The index is read before deletion, while the
        // track is still in the list.
        var before_track = _vm.HoveredPlaylist!.Tracks.IndexOf(tvm);
        Guard(async () => await _vm.DeleteTrackAsync(tvm));

        //reset the hovered track to the previous track, if it exists
        if (before_track > 0)
        {
            _vm.HoveredTrack = _vm.HoveredPlaylist.Tracks[before_track - 1];
        }
        else
        {
            _vm.HoveredPlaylist = null;
        }
    }

    // ---------- UI helpers ----------

    private void SwipeItemView_OnInvoked(object? sender, EventArgs e)
    {
        if (sender is SwipeItemView siv && siv.BindingContext is TrackViewModel tvm)
        {
            // Closes the swipe after an item is invoked so the row doesn't stay open.
            tvm.Swipe?.Close(animated: true);
        }
    }

    private void OnContentLoaded(object? sender, EventArgs e)
    {
    }
}
