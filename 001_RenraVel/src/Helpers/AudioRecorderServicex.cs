/*
 * Records audio through Plugin.Maui.Audio into one fixed record.wav path in the app data
 * directory. Each start creates a new recorder, and stop acts only when that recorder is still
 * recording.
 */
using Plugin.Maui.Audio;
using System;
using System.IO;
using System.Threading.Tasks;

namespace RenraVel.Helpers
{
    public class AudioRecorderServicex
    {
        private readonly IAudioManager _audioManager = AudioManager.Current;
        private IAudioRecorder? _recorder;

        /// <summary>
        /// The getter creates the app data folder if it is missing, so callers can take the path
        /// before anything has been written.
        /// </summary>
        public string OutputFilePath
        {
            get
            {
                string fileName = "record.wav";
                string folder = FileSystem.Current.AppDataDirectory;
                if (!Directory.Exists(folder))
                    Directory.CreateDirectory(folder);
                return Path.Combine(folder, fileName);
            }
        }

        public async Task StartRecordingAsync()
        {
            _recorder = _audioManager.CreateRecorder();
            try
            {
                await _recorder.StartAsync(OutputFilePath);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task StopRecordingAsync()
        {
            // Stopping with no earlier start, or after the recorder has already stopped, does
            // nothing.
            if (_recorder != null && _recorder.IsRecording)
            {
                await _recorder.StopAsync();
                // 파일 존재 확인용 디버깅
                var exists = File.Exists(OutputFilePath);
            }
        }



    }
}
