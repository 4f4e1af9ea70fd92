/*
 * Backs an audio manager screen. It loads playlists through AudioManagerService, shows the
 * selected playlist's audio entries as item view models, and forwards playback to IAudioService.
 * Choosing a playlist rebuilds AudioFiles and makes its first entry CurrentItem. The change
 * handlers keep at most one IsSelected flag set among playlists and among items. A dispatcher
 * timer, started by play/pause and Next, copies the service's Progress into PlaybackProgress and
 * stops once the service stops playing. Edits call the service first and change the bound lists
 * only if it does not throw.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenraVel.Resources.Strings;
using RenraVel.Services;
using RenraVel.ViewModels;
using Zalrator.Contracts;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Enums;
using Microsoft.IdentityModel.JsonWebTokens;
using System.Collections.ObjectModel;



namespace RenraVel.ViewModels;

public partial class AudioManagerViewModel : ObservableObject
{
    private readonly AudioManagerService _audioManagerService;
    private IAudioService _audioService;

    [ObservableProperty]
    private ObservableCollection<PlaylistViewModel> playlists = new();

    public ObservableCollection<Playlist> FirstLevelFolders { get; set; } = new();

    [ObservableProperty]
    private PlaylistViewModel selectedPlaylist;

    [ObservableProperty]
    private ObservableCollection<AudioFileItemViewModel>? audioFiles;

    [ObservableProperty]
    private double playbackProgress;

    [ObservableProperty]
    private string playPauseIcon = "⏯️";

    [ObservableProperty]
    private bool isLooping;

    [ObservableProperty]
    private int currentIndex = 0;

    [ObservableProperty]
    private AudioFileItemViewModel currentItem;

    [ObservableProperty]
    private Microsoft.Maui.Graphics.Color loopingColor = Colors.Gray;



    /// <summary>
    /// Created from the application dispatcher in the constructor; its Tick calls ToStart, and
    /// PlayPauseAsync sets its interval to one second.
    /// </summary>
    private Microsoft.Maui.Dispatching.IDispatcherTimer timer;

    public AudioManagerViewModel(AudioManagerService audioManagerService, IAudioService audioService)
    {
        _audioService = audioService;
        _audioManagerService = audioManagerService;
        
        // The async load is started but not awaited, so Playlists may still be empty when the
        // constructor returns.
        LoadPlaylistsCommand.Execute(null);
        timer = global::Microsoft.Maui.Controls.Application.Current!.Dispatcher.CreateTimer();
        timer.Tick += (s, e) => { ToStart(); };
    }

    [ObservableProperty]
    private AudioFileItemViewModel? selectedAudioFileItem;



    /// <summary>
    /// Clears every playlist's mark before setting the new one. A null value only clears marks and
    /// leaves AudioFiles as it was. Entries are wrapped fresh each time and null ones are skipped:
    /// [a, null, b] gives two items, with CurrentItem = a.
    /// </summary>
    partial void OnSelectedPlaylistChanged(PlaylistViewModel value)
    {
        try
        {
            if (Playlists == null) return;

            foreach (var p in Playlists)
                p.IsSelected = false;

            if (value != null)
            {
                value.IsSelected = true;

                var audioFiles = value?.Playlist?.AudioFiles;

                if (audioFiles == null)
                {
                    AudioFiles = new ObservableCollection<AudioFileItemViewModel>();
                }
                else
                {
                    AudioFiles = new ObservableCollection<AudioFileItemViewModel>(
                        audioFiles
                            .Where(f => f != null)
                            .Select(f => new AudioFileItemViewModel(f))
                    );

                }



                if (AudioFiles!.Count > 0)
                {
                    CurrentItem = AudioFiles[0];
                }
            }


        }
        catch (Exception ex)
        {
            // The alert is not awaited because this partial method returns void.
            _ = Shell.Current.DisplayAlertAsync("錯誤", $"載入音訊時發生錯誤：{ex.Message}", "OK");
        }
    }

    partial void OnCurrentItemChanged(AudioFileItemViewModel? value)
    {
        if (AudioFiles == null) return;

        foreach (var audio in AudioFiles)
            audio.IsSelected = false;

        if (value != null)
        {
            value.IsSelected = true;
            // Assigning the value the property already holds does not raise the change again, so
            // this does not recurse.
            CurrentItem = value;
        }
    }

    partial void OnSelectedAudioFileItemChanged(AudioFileItemViewModel? value)
    {
        if (AudioFiles == null) return;

        // 先全部取消選取
        foreach (var audio in AudioFiles)
        {
            audio.IsSelected = false;
        }

        // 再選現在這一個
        if (value != null)
        {
            value.IsSelected = true;

            // Setting CurrentItem runs OnCurrentItemChanged, which repeats the same flag reset.
            CurrentItem = value;
        }
    }

    [RelayCommand]
    private async Task DeleteAudio(AudioFileItemViewModel? audio)
    {
        if (audio == null)
        {
            return;
        }


        bool confirm = await Shell.Current.DisplayAlertAsync("確認", $"確定要刪除 {audio.Name} 嗎？", "刪除", "取消");

        // Nothing is deleted unless the user confirms.
        if (!confirm) return;

        try
        {
            await _audioManagerService.DeleteAudioFileAsync(audio.AudioFile);
        }
        catch (Exception ex)
        {
            await Shell.Current.DisplayAlertAsync("", ex.Message, "OK");
            return;
        }



        // Reached only when the service call did not throw, so the list and storage stay in step.
        AudioFiles.Remove(audio);
    }

    [RelayCommand]
    private async Task RenameAudioAsync(AudioFileItemViewModel? audio)
    {
        if (audio == null) return;

        string newName = await Shell.Current.DisplayPromptAsync("重新命名", $"輸入 {audio.Name} 的新名稱", "OK", "Cancel", null, -1, null, audio.Name);

        if (string.IsNullOrWhiteSpace(newName) || newName == audio.Name) return;


        try
        {
            await _audioManagerService.RenameAudioFileAsync(audio.AudioFile, newName);
        }
        catch (Exception ex)
        {
            await Shell.Current.DisplayAlertAsync("", ex.Message, "OK");
            return;
        }

        // Removing and re-inserting the same item at its index keeps its position and makes the
        // bound list redraw it with the new name.
        var index = AudioFiles.IndexOf(audio);

        AudioFiles.RemoveAt(index);
        AudioFiles.Insert(index, audio);

    }

    [RelayCommand]
    private async Task DownloadAudioAsync(AudioFileItemViewModel vm)
    {
        if (vm?.AudioFile == null) return;
        await _audioManagerService.DownloadAudioFileAsync(vm.AudioFile);
    }

    [RelayCommand]
    private async Task DownloadAudioHTTPAsync()
    {
        if (SelectedPlaylist == null)
        {
            await Shell.Current.DisplayAlertAsync("錯誤", "請先選擇播放清單", "OK");
            return;
        }

        string url = await Shell.Current.DisplayPromptAsync("下載音檔", "輸入音檔 URL", "OK", "Cancel", null, -1, null, "");
        if (string.IsNullOrWhiteSpace(url)) return;

        // The entry name is the last URL segment without its extension, so a URL ending in
        // /music/song.mp3 gives song.
        string name = Path.GetFileNameWithoutExtension(url);
        var audioItem = await _audioManagerService.DownloadAudioFileHTTPAsync(SelectedPlaylist.Playlist, name, url);

        // A null result from the service adds nothing to the list.
        if (audioItem != null)
        {
            AudioFiles.Add(new AudioFileItemViewModel(audioItem));
        }
    }

    [RelayCommand]
    public async Task LoadPlaylists()
    {

        var playlists = await _audioManagerService.LoadAllPlaylistsAsync();
        // Replaces the whole collection with new wrappers, so earlier IsSelected flags are not
        // carried over.
        Playlists = new ObservableCollection<PlaylistViewModel>(
            playlists.Select(p => new PlaylistViewModel(p))
        );

        
    }


    [RelayCommand]
    private async Task PlayAudioAsync(AudioFileItemViewModel vm)
    {
        if (vm?.AudioFile == null) return;
        // Plays the given file directly without changing CurrentItem or starting the progress
        // timer.
        await _audioService.PlayAudioAsync(vm.AudioFile.FilePath);
    }

    [RelayCommand]
    private async Task PlayPauseAsync()
    {
        if (_audioService == null) return;
        if (AudioFiles == null || currentItem == null) return;
        // The service decides the new state and returns the icon to show for it.
        PlayPauseIcon = await _audioService.PlayPauseAsync(currentItem.FilePath);
        // Polls progress once a second until ToStart sees playback has stopped.
        timer.Interval = TimeSpan.FromSeconds(1);
        timer.Start();

        PlaybackProgress = _audioService.Progress;

    }
    private void ToStart()
    {
        // Tick may arrive off the UI thread, so bound properties are set on the main thread;
        // stopping here ends polling at pause or end of track.
        MainThread.BeginInvokeOnMainThread( () =>
        {
            PlaybackProgress = _audioService.Progress;
            if (!_audioService.IsPlaying)
            {
                timer.Stop();
            }
        });
    }

    [RelayCommand]
    private void Rewind()
    {
        // Moves playback back 5 in whatever unit IAudioService.Rewind uses.
        _audioService.Rewind(5);
    }

    [RelayCommand]
    private void Next()
    {
        if (AudioFiles == null || AudioFiles.Count == 0) return;

        // IndexOf gives -1 when currentItem is not in the list, which makes the next index 0. With
        // 3 items and the current one at 2, (2 + 1) % 3 = 0 wraps to the first.
        int currentIndex = AudioFiles.IndexOf(currentItem);
        int nextIndex = (currentIndex + 1) % AudioFiles.Count;

        // Assigns the CurrentItem property, so OnCurrentItemChanged moves the IsSelected flags.
        CurrentItem = AudioFiles[nextIndex];

        // Not awaited; the backing field already holds the new item set just above.
        _audioService.NextAsync(currentItem.FilePath);

        // Progress and icon are reset for the new track, then the timer resumes polling.
        PlaybackProgress = 0;
        PlayPauseIcon = "⏯️";

        timer.Start();
    }

    [RelayCommand]
    private void ToggleLoop()
    {
        // The service holds the loop state; the color only mirrors the value it returns.
        bool isLooping = _audioService.ToggleLoop();
        LoopingColor = isLooping ? Color.FromArgb("#4B0082") : Colors.Gray;
    }


    // ---------- Playlists (add, rename, delete) ----------
    // The page may call these off the UI thread, so the lists are changed on the dispatcher.

    public async Task AddPlaylistAsync(string name)
    {
        // The database call finishes before the view model is added, so the list shows only stored
        // playlists.
        var playlist = new Playlist { Name = name };
        await _audioManagerService.InsertPlaylistAsync(playlist);
        await Application.Current!.Dispatcher.DispatchAsync(() => Playlists.Add(new PlaylistViewModel(playlist)));
    }

    public async Task RenamePlaylistAsync(PlaylistViewModel playlist, string newName)
    {
        await _audioManagerService.RenamePlaylistAsync(playlist.Playlist, newName);
        await Application.Current!.Dispatcher.DispatchAsync(() => playlist.Name = newName);
    }

    /// <summary>
    /// Deletes the playlist with its sub-playlists; their audio entries go with them, the files
    /// stay on disk.
    /// </summary>
    public async Task DeletePlaylistAsync(PlaylistViewModel playlist)
    {
        await _audioManagerService.DeletePlaylistAsync(playlist.Playlist);
        await Application.Current!.Dispatcher.DispatchAsync(() =>
        {
            // If the deleted playlist was selected, selection and its audio list are cleared
            // before it leaves the collection.
            if (SelectedPlaylist == playlist)
            {
                SelectedPlaylist = null;
                AudioFiles = new ObservableCollection<AudioFileItemViewModel>();
            }
            Playlists.Remove(playlist);
        });
    }

    /// <summary>
    /// Raised by ShowPlaylistPopup so that a subscriber, not this view model, opens the popup.
    /// </summary>
    public event EventHandler? RequestShowPlaylistPopup;

    [RelayCommand]
    private void ShowPlaylistPopup()
    {
        // 只發出請求，不控制 UI
        RequestShowPlaylistPopup?.Invoke(this, EventArgs.Empty);
    }


}
