using System;
using NAudio.Wave;
namespace RenraVel.Helpers
{
    /// <summary>
    /// Records 16 kHz mono PCM to a WAV file with NAudio.
    /// </summary>
    public class AudioRecorder
    {
        private WaveInEvent waveIn;
        private WaveFileWriter writer;
        private string outputFilePath;

        public void StartRecording(string filePath = "record.wav")
        {
            outputFilePath = filePath;
            waveIn = new WaveInEvent
            {
                WaveFormat = new WaveFormat(16000, 1) // 16kHz, mono
            };

            // Both handlers keep this recording's writer and device, so a late buffer or stop from
            // an earlier recording does not reach a newer one.
            WaveFileWriter currentWriter = null;
            var currentWaveIn = waveIn;
            waveIn.DataAvailable += (s, e) =>
            {
                currentWriter?.Write(e.Buffer, 0, e.BytesRecorded);
            };

            // Disposing the writer finishes the WAV header, so the file is complete only after
            // RecordingStopped has fired.
            waveIn.RecordingStopped += (s, e) =>
            {
                currentWriter?.Dispose();
                currentWaveIn.Dispose();
            };

            // Created before StartRecording, so the first DataAvailable buffer has a writer to go
            // to.
            writer = currentWriter = new WaveFileWriter(outputFilePath, waveIn.WaveFormat);
            waveIn.StartRecording();
        }

        public void StopRecording()
        {
            // Does nothing if recording never started.
            waveIn?.StopRecording();
        }
    }
}
