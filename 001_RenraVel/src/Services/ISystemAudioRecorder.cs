/*
 * Starts and stops a system audio recording and exposes its file path.
 */
namespace RenraVel.Services
{
    public interface ISystemAudioRecorder
    {
        Task StartAsync();
        Task StopAsync();
        string GetFilePath();
    }
}
