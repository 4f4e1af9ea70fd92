/*
 * Records one take at a time and can save it as a WAV file with a random name under app data.
 * Start creates a fresh recorder; stop keeps the resulting audio source and drops any player built
 * from the previous take. Playback either replays that in-memory source through a reused player or
 * opens the last saved file with a separate async player.
 */
using Plugin.Maui.Audio;

namespace RenraVel.Services
{
    public class AudioRecorderService
    {
        private readonly IAudioManager _audioManager = AudioManager.Current;
        private IAudioRecorder? _recorder;
        private IAudioSource? _audioSource;
        /// <summary>
        /// Player for the in-memory take, kept so later calls replay it instead of creating
        /// another.
        /// </summary>
        private IAudioPlayer? _player;

        // 儲存檔案路徑（可選）
        private string? _recordFilePath;

        public string OutputFilePath => Path.Combine(FileSystem.AppDataDirectory, "record.wav");

        public AudioRecorderService()
        {
               
        }

        public async Task StartRecordingAsync()
        {
            var options = new AudioRecorderOptions
            {
                SampleRate = 16000,
                Channels = ChannelType.Mono,
                ThrowIfNotSupported = false
            };

            // A new recorder each start, so an earlier recorder is no longer reachable through
            // this field.
            _recorder = _audioManager.CreateRecorder();

            try
            {
                await _recorder.StartAsync();
            }
            catch (Exception ex)
            {
                // The original exception is wrapped, carrying over only its message.
                throw new Exception("❌ 錄音失敗: " + ex.Message);
            }
        }

        public async Task StopRecordingAsync()
        {
            if (_recorder != null && _recorder.IsRecording)
            {
                // Replaces any earlier take; disposing the player makes the next
                // PlayRecordingAsync build one from this source.
                _audioSource = await _recorder.StopAsync();
                _player?.Dispose();
                _player = null;
            }
        }

        // 儲存成檔案
        public async Task<string> SaveToFile()
        {
            // Returns an empty string when nothing has been recorded yet.
            if (_audioSource == null)
                return "";

            try
            {
                // 儲存目錄檢查
                _recordFilePath = GenerateRandomFileName(".wav");
                var path = Path.GetDirectoryName(_recordFilePath);
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);

                // 寫入檔案
                using var inputStream = _audioSource.GetAudioStream();
                using var outputFileStream = File.Create(_recordFilePath);
                await inputStream.CopyToAsync(outputFileStream);
                await outputFileStream.FlushAsync();  // 確保封包被完整寫出
                return _recordFilePath;
            }
            catch (Exception ex)
            {

                throw ex;
            }

        }

        // ✅ 播放剛剛錄音的記憶體音訊
        public async Task PlayRecordingAsync()
        {

            // Ignored while a recording is running.
            if (_recorder != null  && _recorder.IsRecording)
                return;// 在錄音中

            // An existing player is played again from where it is rather than rebuilt; a new
            // recording clears it so that the new take is heard.
            if (_player != null)
            {
                _player.Play();     
                return;
            }

            if (_audioSource == null)
                return;  // 就是錄音時有錄製音訊


            // 用當前紀錄的內存資料來 play
            _player =  Plugin.Maui.Audio.AudioManager.Current.CreatePlayer(_audioSource.GetAudioStream());
            _player.Play();
        }

        // ✅ 播放剛剛錄音產生的檔案
        public async Task PlayRecordingFileAsync()
        {

            if (_recordFilePath == null  || !File.Exists(_recordFilePath))
                return;

            if (_player != null && _player.IsPlaying)
                _player.Stop();


            var audioManager = Plugin.Maui.Audio.AudioManager.Current;

            // This player is not stored in _player, so later calls cannot stop it; the method
            // awaits its PlayAsync before returning.
            var stream = File.OpenRead(_recordFilePath);
            var player = audioManager.CreateAsyncPlayer(stream);
            await player.PlayAsync();
        }


        public string GetFilePath()
        {
            // Null until SaveToFile has succeeded.
            return _recordFilePath;
        }


        // 產生副檔名
        private string GenerateRandomFileName(string extension = ".wav")
        {
            // GetRandomFileName returns an 8.3-style name; with the dot removed the first six
            // characters are kept, giving a name such as "k3x9qv.wav".
            string smallRandom = Path.GetRandomFileName().Replace(".", "").Substring(0, 6); // 額外加了一個隨機碼
            string fileName = $"{smallRandom}{extension}"; // 10碼總長度
            return Path.Combine(FileSystem.AppDataDirectory, fileName);
        }



    }

}
