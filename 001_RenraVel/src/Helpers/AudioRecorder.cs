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

            waveIn.DataAvailable += (s, e) =>
            {
                writer?.Write(e.Buffer, 0, e.BytesRecorded);
            };

            // Disposing the writer finishes the WAV header, so the file is complete only after
            // RecordingStopped has fired.
            waveIn.RecordingStopped += (s, e) =>
            {
                writer?.Dispose();
                waveIn.Dispose();
            };

            // Created before StartRecording, so the first DataAvailable buffer has a writer to go
            // to.
            writer = new WaveFileWriter(outputFilePath, waveIn.WaveFormat);
            waveIn.StartRecording();
        }

        public void StopRecording()
        {
            // Does nothing if recording never started.
            waveIn?.StopRecording();
        }
    }
}
