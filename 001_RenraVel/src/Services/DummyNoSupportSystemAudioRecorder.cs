/*
 * Reports system-audio recording as unsupported: starting throws NotSupportedException, stopping
 * completes immediately, and no file path is ever returned.
 */
using System;
using System.Threading.Tasks;
using NAudio.Wave;

namespace RenraVel.Services;
public class DummyNoSupportSystemAudioRecorder : ISystemAudioRecorder
{
    public Task StartAsync() => throw new NotSupportedException("此平台不支援錄系統音");
    public Task StopAsync() => Task.CompletedTask;
    public string? GetFilePath() => null;
}
