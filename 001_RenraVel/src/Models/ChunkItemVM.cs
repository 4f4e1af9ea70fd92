/*
 * Holds one text chunk of a lesson with its translation and the flags a view binds to, raising
 * PropertyChanged only when a value really changes. Toggling ShowNative also drives Opacity to 1
 * or 0, so a view can fade the translation through one binding. SpeakAsync, exposed as a command
 * generated by the toolkit, copies the chunk to the clipboard and plays it through the shared TTS
 * service, repeating or looping according to the app settings it reads at the moment of the call.
 */
using CommunityToolkit.Mvvm.Input;
using RenraVel.Helpers;
using RenraVel.Services;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace RenraVel.Models
{
    public partial class ChunkItemVM : INotifyPropertyChanged
    {
        private readonly TTSService _ttsService;
        private string _lessonUid { get; set; }
        public string Text { get; set; }
        private string? _targetVoice { get; set; }
        public string Native { get; set; }
        private bool _hasSplitter;
        private bool _isPlaying;
        private bool _showNative;
        private double _opacity;


        /// <summary>
        /// lessonUid and targetVoice stay private and are only handed on to the TTS service when
        /// the chunk is spoken.
        /// </summary>
        public ChunkItemVM(TTSService ttsService, string lessonUid, string text, string? targetVoice, string native, bool hasSplitter)
        {
            this._ttsService = ttsService;
            this._lessonUid = lessonUid;
            this.Text = text;
            _targetVoice = targetVoice;
            this.Native = native;
            this._hasSplitter = hasSplitter;
            // Nothing hides a chunk's translation by itself: the page's ShowNativeChunk switch does.
            this._showNative = true;
        }

        public bool HasSplitter
        {
            get => _hasSplitter;
            set
            {
                // The guard keeps an unchanged value from raising a redundant PropertyChanged.
                if (_hasSplitter != value)
                {
                    _hasSplitter = value;
                    OnPropertyChanged(nameof(HasSplitter));
                }
            }
        }

        public bool IsPlaying
        {
            get => _isPlaying;
            set
            {
                if (_isPlaying != value)
                {
                    _isPlaying = value;
                    OnPropertyChanged(nameof(IsPlaying));
                }
            }
        }

        internal CancellationTokenSource? NativeDelayCts { get; set; }

        public bool ShowNative
        {
            get => _showNative;
            set
            {
                if (_showNative != value)
                {
                    _showNative = value;
                    OnPropertyChanged(nameof(ShowNative));

                    // Opacity follows ShowNative only through this setter; setting Opacity
                    // directly leaves ShowNative as it was.
                    Opacity = _showNative ? 1 : 0;
                }
            }
        }

        public double Opacity
        {
            get => _opacity;
            set
            {
                if (_opacity != value)
                {
                    _opacity = value;
                    OnPropertyChanged(nameof(Opacity));
                }
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        [RelayCommand]
        public async Task SpeakAsync(string text, CancellationToken ct = default)
        {
            var ttsProvider = AppSettings.TtsProvider;
            // An empty voice passes through untouched; otherwise the provider name is compared
            // case-insensitively and only "google" sends the voice through MapToWavenet.
            var tvoice = this._targetVoice != "" ? (ttsProvider.ToLower() == "google"
                ? Helpers.VoiceHelper.MapToWavenet(_targetVoice)
                : _targetVoice)
                : _targetVoice;

            // The clipboard is set before any audio plays, so the text is there even if playback
            // is cancelled or throws.
            await Microsoft.Maui.ApplicationModel.DataTransfer.Clipboard.SetTextAsync(text);

            int index = 0;
            int repeat = AppSettings.RepeatFirst;
            // loop is read once, but the while condition rereads AppSettings.LoopSentence, so
            // switching that setting off ends a looping run after the current play.
            var loop = AppSettings.LoopSentence;
            do
            {
                await _ttsService.PlayTextAsync(
                 lessonUid: _lessonUid,
                 ttsProvider: ttsProvider,
                 text: text,
                 voice: tvoice,
                 speed: AppSettings.Speed,
                 pauseMs: AppSettings.PauseMs,
                 ct: ct);

                index++;
                // Without looping, the chunk plays RepeatFirst times: with 3 it plays three times,
                // and with 0 or less it still plays once, since this check follows the first play.
                if (!loop && index >= repeat)
                    break;

            } while (!loop || AppSettings.LoopSentence);
        }
    }

}
