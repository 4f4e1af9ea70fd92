/*
 * Seeds a fresh database with one playlist named "Default Playlist". The emptiness check looks
 * only at the Playlists table, so a database that already holds any playlist is left untouched.
 */
using Zalrator.Data;
using Zalrator.Domain.Entities;
using Microsoft.EntityFrameworkCore;

namespace RenraVel.Services;

public class DatabaseSeeder
{
    private readonly LocalDbContext _dbContext;

    public DatabaseSeeder(LocalDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public string TopicId { get; set; }
    public string Language { get; set; }
    public string Level { get; set; }
    public string TopicTitle { get; set; }
    public string Description { get; set; }

    public async Task SeedAsync()
    {
        // 只有當 DB 為空時才寫入預設值
        if (await _dbContext.Playlists.AnyAsync())
            return;

        var playlist = new Playlist
        {
            Name = "Default Playlist"
        };

        _dbContext.Playlists.Add(playlist);

        await _dbContext.SaveChangesAsync();
    }

    /// <summary>
    /// GetCategory and GetRole return new detached entities. Neither is added to _dbContext here,
    /// so nothing they build is stored by this class.
    /// </summary>
    private Category GetCategory(string lang, string id, string name)
    {
        return new Category
        {
            Lang = lang,
            CategoryID = id,
            CategoryName = name
        };
    }

    private Role GetRole(string lang, string id, string name)
    {
        return new Role
        {
            Lang = lang,
            RoleID = id,
            RoleName = name
        };
    }
}
