using Zalrator.Domain.Entities;

namespace RenraVel.Services
{
    /// <summary>
    /// Playback contract; Progress and IsPlaying expose the current player state to callers.
    /// </summary>
    public interface IAudioService
    {
        /// <summary>
        /// Builds the audio file item for a name in a playlist, with the file's full path.
        /// </summary>
        /// <param name="playlist">The playlist containing the audio file.</param>
        /// <param name="audioName">The name of the audio file to retrieve.</param>
        /// <returns>A <see cref="ValueTuple{AudioFileItem, String, Boolean}"/> containing the audio file item, the file's full path, and a flag telling whether the file already exists.</returns>
        (AudioFileItem item, string fullPath, bool itemExist) GetAudioFileItem(Playlist playlist, string audioName);

        /// <summary>
        /// Playback position as reported by the service.
        /// </summary>
        double Progress { get; }
        bool IsPlaying { get; }

        /// <summary>
        /// Paths are relative, so the service resolves them against its own base location.
        /// </summary>
        Task PlayAudioAsync(string relativePath);

        /// <summary>
        /// Toggles audio playback state between play and pause.
        /// </summary>
        /// <param name="relativePath">Relative path to the audio file.</param>
        /// <returns>A Task that returns status message: "Paused", "Resumed", or an error message.</returns>
        Task<string> PlayPauseAsync(string relativePath);

        /// <summary>
        /// Takes the path of the track to move to rather than reading it from the playlist.
        /// </summary>
        Task NextAsync(string relativePath);
        /// <summary>
        /// Default step is 5 seconds.
        /// </summary>
        void Rewind(int second = 5);

        /// <summary>
        /// Toggles loop mode on/off.
        /// </summary>
        /// <returns>True if loop was enabled, false if disabled.</returns>
        bool ToggleLoop();
    }
}
