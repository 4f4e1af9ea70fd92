/*
 * Local persistence contract for playlists and audio file items. Playlists can be listed, saved
 * and deleted, while audio files can only be saved and deleted; there is no read method for them
 * here.
 */
using Zalrator.Domain.Entities;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RenraVel.Services.LocalRepositories
{
    public interface IAudioRepository
    {
        // Playlist CRUD
        Task<List<Playlist>> GetPlaylistsAsync();
        Task SavePlaylistAsync(Playlist playlist);
        Task DeletePlaylistAsync(Playlist playlist);

        // AudioFileItem CRUD
        Task SaveAudioFileAsync(AudioFileItem file);
        Task DeleteAudioFileAsync(AudioFileItem file);
    }
}
