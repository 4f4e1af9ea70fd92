/*
 * Maps playlists to MP3 files under an AudioFiles folder in app data and drives one audio player
 * over them. GetAudioFileItem produces a path relative to that folder, which PlayAudioAsync
 * resolves against the same folder. The playback controls act on whichever player PlayAudioAsync
 * created last. The loop flag is kept on the service so players created later pick it up.
 */
using Zalrator.Domain.Entities;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using Plugin.Maui.Audio;
using System;
using System.IO;
using System.Threading.Tasks;

namespace RenraVel.Services
{
    public class AudioService : IAudioService
    {
        private readonly TTSService _ttsService;
        private readonly string _baseFolder;
        private IAudioPlayer _audioPlayer;

        public AudioService(TTSService ttsService)
        {
            _baseFolder = Path.Combine(FileSystem.AppDataDirectory, "AudioFiles");
            Directory.CreateDirectory(_baseFolder);
            _ttsService = ttsService;
        }

        // 取得內容資訊（未進音檔表）
        public (AudioFileItem item, string fullPath, bool itemExist) GetAudioFileItem(Playlist playlist, string audioName)
        {
            // A nested playlist gets a parent/child folder: ParentId 3 and Id 7 give "3/7", so
            // audio "a" resolves to AudioFiles/3/7/a.mp3, while a top-level playlist 7 gives just
            // "7".
            string playlistFolder = playlist.ParentId == null
        ? playlist.Id.ToString()
        : Path.Combine(playlist.ParentId.ToString(), playlist.Id.ToString());

            string fullPath = Path.Combine(_baseFolder, playlistFolder, audioName + ".mp3");

            // Creates the playlist folder as a side effect, even when the file itself is absent
            // and itemExist is false.
            Directory.CreateDirectory(Path.GetDirectoryName(fullPath));

            bool itemExist = File.Exists(fullPath);

            // FilePath is relative to the base folder, the form PlayAudioAsync takes, and Duration
            // is left at zero.
            return
            (new AudioFileItem()
            {
                Name = audioName,
                FilePath = Path.Combine(playlistFolder, audioName + ".mp3"),
                Duration = TimeSpan.Zero,
                CreatedAt = DateTime.UtcNow,
                PlaylistId = playlist.Id
            },
            fullPath,
            itemExist);
        }

        // IAudioPlayer property
        public double Progress
        {
            get
            {
                // Gives a ratio from 0 to 1: a position of 30 in a duration of 120 gives 0.25.
                // With no player or a zero duration it reports 0 rather than dividing.
                if (_audioPlayer is { Duration: > 0 })
                    return _audioPlayer.CurrentPosition / _audioPlayer.Duration;

                return 0;
            }
        }
        public bool IsPlaying => _audioPlayer?.IsPlaying ?? false;
        public Action<double> OnProgressChanged { get; set; }

        // IAudioPlayer methods
        public async Task PlayAudioAsync(string relativePath)
        {
            string fullPath = Path.Combine(_baseFolder, relativePath);

            if (!File.Exists(fullPath))
            {
                // When the file is missing, the alert is shown and _audioPlayer keeps its previous
                // value.
                await Shell.Current.DisplayAlertAsync("錯誤", "找不到音檔", "OK");
                return;
            }

            var audioManager = AudioManager.Current;

            var stream = File.OpenRead(fullPath);

            _audioPlayer = audioManager.CreatePlayer(stream);
            // Applies the stored loop flag, so a toggle made before playback still takes effect.
            _audioPlayer.Loop = this.isLooping;

            _audioPlayer.Play();
        }

        // 播放、暫停、上下一首
        public async Task<string> PlayPauseAsync(string relativePath)
        {
            string buttonText = "";

            // Only the first call uses relativePath. After that, the existing player is paused or
            // resumed whatever path is passed.
            if (_audioPlayer == null)
            {
                await PlayAudioAsync(relativePath);

                // A player that is still null means the file was missing, so the play symbol is
                // returned.
                return _audioPlayer == null ? "▶️" : "⏸️";
            }

            if (_audioPlayer.IsPlaying)
            {
                _audioPlayer.Pause();

                buttonText = "▶️";
            }
            else
            {
                _audioPlayer.Play();

                buttonText = "⏸️";
            }

            return buttonText;
        }

        public async Task NextAsync(string relativePath)
        {
            if (_audioPlayer == null)
                return;

            // Does nothing until something has been played. Otherwise the current track is stopped
            // before a new player replaces it.
            _audioPlayer.Stop();

            await PlayAudioAsync(relativePath);
        }

        public void Rewind(int second)
        {
            if (_audioPlayer == null)
                return;

            // Steps back by the given amount in the player's position units and clamps at the
            // start: position 3 with second 10 gives -7, so it seeks to 0.
            var duration = _audioPlayer.CurrentPosition - second;
            _audioPlayer.Seek(Math.Max(duration, 0));
        }

        private bool isLooping { get; set; }

        public bool ToggleLoop()
        {
            isLooping = !isLooping;

            if (_audioPlayer != null)
                _audioPlayer.Loop = isLooping;

            return isLooping;
        }
    }
}
