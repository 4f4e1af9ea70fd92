/*
 * Handles the page's playlist add, delete and rename actions. Each handler asks the user through a
 * prompt or confirmation dialog, stops on cancel or blank input, and hands the trimmed name or
 * chosen playlist to the view model through Guard. Guard queues the call so the async void
 * handlers never see its exceptions. The remaining helpers walk the nested SubPlaylists tree,
 * either finding a playlist by name or flattening all names into one array.
 */
using RenraVel.ViewModels;

namespace RenraVel.Views;

public partial class AudioManagerPage : ContentPage
{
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

        // A cancelled prompt returns null, so this one check covers both cancelling and entering
        // only spaces.
        if (string.IsNullOrWhiteSpace(result))
        {
            return;
        }

        // Input "  Rock " is stored as "Rock".
        Guard(async () => await _vm.AddPlaylistAsync(result.Trim()));
    }

    private async void OnDeletePlaylistClick(object? sender, EventArgs e)
    {
        // The button's BindingContext is the row's playlist; any other sender is ignored.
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
        // The tap gesture's parameter is expected to carry the tapped playlist, and the direct
        // cast has no fallback.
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
        // The operation runs on the UI thread and any exception it throws is shown to the user.
        // Callers return before it finishes.
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            try { await action(); }
            catch (Exception ex)
            {
                // Guard is static and holds no page reference, so the alert goes to the first
                // window's page; with no window the error is not shown.
                Page? page = Application.Current?.Windows.FirstOrDefault()?.Page;
                if (page != null)
                {
                    await page.DisplayAlertAsync("錯誤", ex.Message, "OK");
                }
            }
        });
    }

    private static PlaylistViewModel? FindPlaylist(IEnumerable<PlaylistViewModel> playlists, string name)
    {
        foreach (PlaylistViewModel playlist in playlists)
        {
            // The search is depth-first, with a parent checked before its children, and the first
            // exact match wins. With top-level A holding child B and a top-level B, searching "B"
            // returns A's child.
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
        // Top-level names come first, then each top-level playlist's descendants. A(A1(A1a)) and
        // B(B1) give [A, B, A1, A1a, B1], and duplicates are kept.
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

    // ---------- UI helpers ----------

    private void OnContentLoaded(object? sender, EventArgs e)
    {
    }
}
