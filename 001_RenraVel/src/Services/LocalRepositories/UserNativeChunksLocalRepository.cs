/*
 * Stores one user's override chunks text for a lesson item in one language, one row per (user,
 * item uid, language) key. Each method creates its own context from the factory and disposes it
 * before returning, so no tracked entity is shared between calls. A null or empty value passed to
 * UpsertAsync deletes the row instead of storing it, so GetAsync then returns null for that key
 * again.
 */
using RenraVel.Services.LocalRepositories;
using Microsoft.EntityFrameworkCore;

namespace RenraVel.Services.LocalRepositories
{
    public class UserNativeChunksLocalRepository : Zalrator.Domain.Interfaces.IUserNativeChunksRepository
    {
        /// <summary>
        /// A factory rather than one context, so every call opens a separate context.
        /// </summary>
        private readonly IDbContextFactory<Zalrator.Data.LocalDbContext> _factory;

        public UserNativeChunksLocalRepository(IDbContextFactory<Zalrator.Data.LocalDbContext> factory)
            => _factory = factory;

        public async Task<string?> GetAsync(string userId, string itemUid, string lang, CancellationToken ct = default)
        {
            using var db = await _factory.CreateDbContextAsync(ct);
            // A no-tracking query that projects only the NativeChunks column; when the key has no
            // row, FirstOrDefaultAsync yields null.
            return await db.UserNativeChunksOverrides
                .AsNoTracking()
                .Where(x => x.UserId == userId && x.LessonItemUid == itemUid && x.TransLang == lang)
                .Select(x => x.NativeChunks)
                .FirstOrDefaultAsync(ct);
        }

        public async Task UpsertAsync(string userId, string lessonUid, string itemUid,
            string lang, string? chunks, CancellationToken ct = default)
        {
            using var db = await _factory.CreateDbContextAsync(ct);

            // Loaded with tracking, because the row may be removed or modified below.
            var entity = await db.UserNativeChunksOverrides
                .FirstOrDefaultAsync(x => x.UserId == userId && x.LessonItemUid == itemUid && x.TransLang == lang, ct);

            // Empty or null chunks mean no override: an existing row is removed, and if there is
            // none nothing is saved at all.
            if (string.IsNullOrEmpty(chunks))
            {
                if (entity != null) { db.UserNativeChunksOverrides.Remove(entity); await db.SaveChangesAsync(ct); }
                return;
            }

            if (entity == null)
            {
                db.UserNativeChunksOverrides.Add(new Zalrator.Domain.Entities.UserNativeChunksOverride
                {
                    UserId = userId,
                    LessonUid = lessonUid,
                    LessonItemUid = itemUid,
                    TransLang = lang,
                    NativeChunks = chunks
                });
            }
            else
            {
                entity.NativeChunks = chunks;
                // SyncedAt is not touched here; UpdateSyncedAtAsync sets it separately.
                entity.UpdatedAt = DateTime.UtcNow;
            }
            await db.SaveChangesAsync(ct);
        }

        public async Task UpdateSyncedAtAsync(string userId, string itemUid,
            string lang, DateTime syncedAt, CancellationToken ct = default)
        {
            using var db = await _factory.CreateDbContextAsync(ct);
            var entity = await db.UserNativeChunksOverrides
                .FirstOrDefaultAsync(x => x.UserId == userId && x.LessonItemUid == itemUid && x.TransLang == lang, ct);
            // A missing row is ignored and nothing is saved.
            if (entity != null)
            {
                entity.SyncedAt = syncedAt;
                await db.SaveChangesAsync(ct);
            }
        }
    }
}
