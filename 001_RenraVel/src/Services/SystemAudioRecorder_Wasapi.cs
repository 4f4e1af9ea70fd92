/*
 * Records what the default output device plays into a WAV file through NAudio's WASAPI loopback
 * capture. StartAsync picks a timestamped path under local app data, opens a capture and a writer
 * in the capture's format, and streams each captured buffer into the file. StopAsync stops and
 * disposes both, and GetFilePath keeps returning the last chosen path after stopping.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using NAudio.Wave;

namespace RenraVel.Services;

public class SystemAudioRecorder_Wasapi : ISystemAudioRecorder
{
    private WasapiLoopbackCapture? _capture;
    private WaveFileWriter? _writer;
    private string? _outputPath;

    public async Task StartAsync()
    {
        // 固定儲存在 LocalApplicationData，檔名加時間
        _outputPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            $"SystemAudio_{DateTime.Now:yyyyMMdd_HHmmss}.wav");

        _capture = new WasapiLoopbackCapture();
        // The writer takes the capture's own WaveFormat so the header matches the bytes written.
        _writer = new WaveFileWriter(_outputPath, _capture.WaveFormat);

        _capture.DataAvailable += (s, a) =>
        {
            // Only the first BytesRecorded bytes of the buffer hold audio.
            _writer?.Write(a.Buffer, 0, a.BytesRecorded);
        };

        _capture.StartRecording();
        await Task.CompletedTask;
    }

    public async Task StopAsync()
    {
        if (_capture != null)
        {
            // Capture is stopped before the writer is disposed so no buffer arrives at a closed
            // writer; disposing the writer completes the WAV header.
            _capture.StopRecording();
            _capture.Dispose();
            _capture = null;
        }
        if (_writer != null)
        {
            _writer.Dispose();
            _writer = null;
        }
        await Task.CompletedTask;
    }

    public string? GetFilePath() => _outputPath;
}
