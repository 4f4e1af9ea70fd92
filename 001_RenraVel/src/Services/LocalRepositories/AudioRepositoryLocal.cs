/*
 * Stores and reads playlists and audio files through an Entity Framework Core context. Reads
 * return only top-level playlists, with one level of children loaded. Each save or delete commits
 * at once with SaveChangesAsync, so no call depends on another to persist its change.
 */
using Zalrator.Data;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using Microsoft.EntityFrameworkCore;
namespace RenraVel.Services.LocalRepositories;

public class AudioRepositoryLocal : IAudioRepository
{
    private readonly LocalDbContext _dbContext;

    public AudioRepositoryLocal(LocalDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    /// <summary>
    /// Include loads only direct children, so deeper nesting levels are not fetched by this query.
    /// </summary>
    public async Task<List<Playlist>> GetPlaylistsAsync()
    {
        // Return only the roots, with their direct sub-playlists and audio files
        return await _dbContext.Playlists
            .Where(p => p.ParentId == null)
            .Include(p => p.SubPlaylists)
            .Include(p => p.AudioFiles)
            .ToListAsync();
    }

    public async Task SavePlaylistAsync(Playlist playlist)
    {
        // An Id of 0 marks a new entity, so Add lets the database assign the key; any other Id is
        // sent to Update as an existing row.
        if (playlist.Id == 0)
        {
            _dbContext.Playlists.Add(playlist);
        }
        else
        {
            _dbContext.Playlists.Update(playlist);
        }
        await _dbContext.SaveChangesAsync();
    }

    public async Task DeletePlaylistAsync(Playlist playlist)
    {
        _dbContext.Playlists.Remove(playlist);
        await _dbContext.SaveChangesAsync();
    }

    public async Task SaveAudioFileAsync(AudioFileItem file)
    {
        if (file.Id == 0)
        {
            _dbContext.AudioFiles.Add(file);
        }
        else
        {
            _dbContext.AudioFiles.Update(file);
        }
        await _dbContext.SaveChangesAsync();
    }

    public async Task DeleteAudioFileAsync(AudioFileItem file)
    {
        _dbContext.AudioFiles.Remove(file);
        await _dbContext.SaveChangesAsync();
    }
}
