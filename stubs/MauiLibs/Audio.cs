// Stands in for Plugin.Maui.Audio (an audio device): players keep time without sound, recorders write silent WAV.
using Microsoft.Maui.Dispatching;

namespace Plugin.Maui.Audio
{
    public interface IAudioManager
    {
        IAudioPlayer CreatePlayer(Stream audioStream);
        AsyncAudioPlayer CreateAsyncPlayer(Stream audioStream);
        IAudioRecorder CreateRecorder();
    }

    public sealed class AudioManager : IAudioManager
    {
        public static IAudioManager Current { get; } = new AudioManager();

        public IAudioPlayer CreatePlayer(Stream audioStream) => new AudioPlayer(audioStream);

        public AsyncAudioPlayer CreateAsyncPlayer(Stream audioStream) => new AsyncAudioPlayer(new AudioPlayer(audioStream));

        public IAudioRecorder CreateRecorder() => new AudioRecorder();
    }

    public interface IAudioPlayer : IDisposable
    {
        /// <summary>Length in seconds, as the stream's header tells it (0 when it doesn't).</summary>
        double Duration { get; }
        /// <summary>Position in seconds.</summary>
        double CurrentPosition { get; }
        bool IsPlaying { get; }
        bool Loop { get; set; }
        event EventHandler PlaybackEnded;
        void Play();
        void Pause();
        void Stop();
        void Seek(double position);
    }

    /// <summary>Plays to the end and then completes.</summary>
    public class AsyncAudioPlayer
    {
        private readonly IAudioPlayer _player;

        internal AsyncAudioPlayer(IAudioPlayer player) => _player = player;

        public async Task PlayAsync(CancellationToken token = default)
        {
            var ended = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            EventHandler onEnded = (_, _) => ended.TrySetResult();
            _player.PlaybackEnded += onEnded;
            try
            {
                using (token.Register(() => { _player.Stop(); ended.TrySetCanceled(token); }))
                {
                    _player.Play();
                    await ended.Task;
                }
            }
            finally
            {
                _player.PlaybackEnded -= onEnded;
                _player.Dispose();
            }
        }
    }

    /// <summary>
    /// A player without an output device: it reads the whole stream, takes the length from a WAV or
    /// MP3 header, and runs a clock so that position, IsPlaying and PlaybackEnded behave.
    /// </summary>
    internal sealed class AudioPlayer : IAudioPlayer
    {
        private readonly object _gate = new();
        private readonly IDispatcher _dispatcher;
        private Timer _timer;
        private int _run;                 // bumped on every start/stop so a late timer tick is ignored
        private double _offset;           // seconds played before the clock was last started
        private DateTime _startedAt;

        public AudioPlayer(Stream stream)
        {
            using var buffer = new MemoryStream();
            stream.CopyTo(buffer);
            Duration = AudioLength.Seconds(buffer.ToArray());
            try { _dispatcher = Dispatcher.GetForCurrentThread(); } catch { _dispatcher = null; }
        }

        /// <summary>
        /// Only a WAV or MP3 header is read for this, so any other format gives 0 here, while the
        /// library gets the length from the platform's media player.
        /// </summary>
        public double Duration { get; }
        public bool IsPlaying { get; private set; }
        public bool Loop { get; set; }
        public event EventHandler PlaybackEnded;

        public double CurrentPosition
        {
            get
            {
                lock (_gate)
                    return IsPlaying ? Math.Min(Duration, _offset + (DateTime.UtcNow - _startedAt).TotalSeconds) : _offset;
            }
        }

        public void Play()
        {
            lock (_gate)
            {
                if (IsPlaying)
                    return;
                if (_offset >= Duration)
                    _offset = 0;
                Start();
            }
        }

        public void Pause()
        {
            lock (_gate)
            {
                if (!IsPlaying)
                    return;
                _offset = Math.Min(Duration, _offset + (DateTime.UtcNow - _startedAt).TotalSeconds);
                Halt();
            }
        }

        public void Stop()
        {
            lock (_gate)
            {
                Halt();
                _offset = 0;
            }
        }

        public void Seek(double position)
        {
            lock (_gate)
            {
                _offset = Math.Clamp(position, 0, Duration);
                if (IsPlaying)
                {
                    Halt();
                    Start();
                }
            }
        }

        public void Dispose()
        {
            lock (_gate)
                Halt();
        }

        private void Start()
        {
            IsPlaying = true;
            _startedAt = DateTime.UtcNow;
            var run = ++_run;
            var left = TimeSpan.FromSeconds(Math.Max(0, Duration - _offset));
            _timer = new Timer(_ => OnEnd(run), null, left, Timeout.InfiniteTimeSpan);
        }

        private void Halt()
        {
            IsPlaying = false;
            _run++;
            _timer?.Dispose();
            _timer = null;
        }

        private void OnEnd(int run)
        {
            lock (_gate)
            {
                if (run != _run)
                    return;
                Halt();
                _offset = Duration;
                if (Loop && Duration > 0)
                {
                    _offset = 0;
                    Start();
                    return;
                }
            }

            if (_dispatcher != null)
                _dispatcher.Dispatch(() => PlaybackEnded?.Invoke(this, EventArgs.Empty));
            else
                PlaybackEnded?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>Reads the playing time out of a WAV or MP3 file's header.</summary>
    internal static class AudioLength
    {
        public static double Seconds(byte[] data)
        {
            if (data.Length >= 12 && Ascii(data, 0) == "RIFF" && Ascii(data, 8) == "WAVE")
                return Wav(data);
            return Mp3(data);
        }

        private static string Ascii(byte[] d, int at) => System.Text.Encoding.ASCII.GetString(d, at, 4);

        private static double Wav(byte[] d)
        {
            int byteRate = 0;
            int pos = 12;
            while (pos + 8 <= d.Length)
            {
                var id = Ascii(d, pos);
                int size = BitConverter.ToInt32(d, pos + 4);
                int body = pos + 8;
                if (id == "fmt " && body + 12 <= d.Length)
                    byteRate = BitConverter.ToInt32(d, body + 8);
                if (id == "data")
                {
                    // A recorder may leave the size unset; what the file holds counts then.
                    long bytes = size <= 0 ? d.Length - body : Math.Min(size, d.Length - body);
                    return byteRate > 0 ? (double)bytes / byteRate : 0;
                }
                if (size < 0)
                    break;
                pos = body + size + (size & 1);
            }
            return 0;
        }

        // MPEG-1/2/2.5 Layer III; the first frame's bit rate is taken for the whole file.
        private static readonly int[] BitRatesV1 = { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320 };
        private static readonly int[] BitRatesV2 = { 0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160 };

        private static double Mp3(byte[] d)
        {
            int pos = 0;
            if (d.Length >= 10 && d[0] == 'I' && d[1] == 'D' && d[2] == '3')
                pos = 10 + ((d[6] & 0x7F) << 21 | (d[7] & 0x7F) << 14 | (d[8] & 0x7F) << 7 | (d[9] & 0x7F));

            for (; pos + 4 <= d.Length; pos++)
            {
                if (d[pos] != 0xFF || (d[pos + 1] & 0xE0) != 0xE0)
                    continue;
                int version = (d[pos + 1] >> 3) & 3;    // 3 = MPEG-1, 2 = MPEG-2, 0 = MPEG-2.5, 1 = reserved
                int layer = (d[pos + 1] >> 1) & 3;      // 1 = Layer III
                int rateIndex = d[pos + 2] >> 4;
                if (version == 1 || layer != 1 || rateIndex == 0 || rateIndex == 15 || ((d[pos + 2] >> 2) & 3) == 3)
                    continue;
                int kbps = (version == 3 ? BitRatesV1 : BitRatesV2)[rateIndex];
                return (d.Length - pos) * 8.0 / (kbps * 1000.0);
            }
            return 0;
        }
    }

    public enum ChannelType
    {
        Mono,
        Stereo
    }

    public class AudioRecorderOptions
    {
        public int SampleRate { get; set; } = AudioRecorder.SampleRate;
        public ChannelType Channels { get; set; } = ChannelType.Mono;
        public bool ThrowIfNotSupported { get; set; }
    }

    public interface IAudioRecorder
    {
        bool IsRecording { get; }
        /// <summary>Records into a file of its own.</summary>
        Task StartAsync();
        Task StartAsync(string filePath);
        /// <summary>Ends the recording; null when nothing was recording.</summary>
        Task<IAudioSource> StopAsync();
    }

    /// <summary>A recorder without a microphone: it writes silence as long as it was recording.</summary>
    internal sealed class AudioRecorder : IAudioRecorder
    {
        internal const int SampleRate = 16000;
        private string _path;
        private DateTime _startedAt;

        public bool IsRecording { get; private set; }

        public Task StartAsync() => StartAsync(Path.Combine(Path.GetTempPath(), $"recording_{Guid.NewGuid():N}.wav"));

        public Task StartAsync(string filePath)
        {
            _path = filePath;
            _startedAt = DateTime.UtcNow;
            IsRecording = true;
            return Task.CompletedTask;
        }

        public async Task<IAudioSource> StopAsync()
        {
            if (!IsRecording)
                return null;
            IsRecording = false;

            // 16-bit mono PCM, all zero.
            int dataBytes = (int)((DateTime.UtcNow - _startedAt).TotalSeconds * SampleRate) * 2;
            using (var file = File.Create(_path))
            using (var w = new BinaryWriter(file))
            {
                w.Write("RIFF"u8);
                w.Write(36 + dataBytes);
                w.Write("WAVE"u8);
                w.Write("fmt "u8);
                w.Write(16);
                w.Write((short)1);               // PCM
                w.Write((short)1);               // channels
                w.Write(SampleRate);
                w.Write(SampleRate * 2);         // byte rate
                w.Write((short)2);               // block align
                w.Write((short)16);              // bits per sample
                w.Write("data"u8);
                w.Write(dataBytes);
                w.Write(new byte[dataBytes]);
                await file.FlushAsync();
            }
            return new FileAudioSource(_path);
        }
    }

    public interface IAudioSource
    {
        /// <summary>A new stream over the audio, from its start.</summary>
        Stream GetAudioStream();
    }

    public class FileAudioSource : IAudioSource
    {
        private readonly string _filePath;

        public FileAudioSource(string filePath) => _filePath = filePath;

        public string GetFilePath() => _filePath;

        public Stream GetAudioStream() => File.OpenRead(_filePath);
    }
}
