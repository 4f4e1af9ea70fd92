/*
 * Keeps one user's replacement Native text for a lesson item, per translation language, in the
 * local database, keyed by user, item uid and language. Every method builds and disposes its own
 * context from the factory. UpsertAsync treats null or empty text as removal of the row, and
 * UpdateSyncedAtAsync only stamps a row that already exists.
 */
using RenraVel.Services.LocalRepositories;
using Microsoft.EntityFrameworkCore;

namespace RenraVel.Services.LocalRepositories
{
    public class UserNativeLocalRepository : Zalrator.Domain.Interfaces.IUserNativeRepository
    {
        private readonly IDbContextFactory<Zalrator.Data.LocalDbContext> _factory;

        public UserNativeLocalRepository(IDbContextFactory<Zalrator.Data.LocalDbContext> factory)
            => _factory = factory;

        public async Task<string?> GetAsync(string userId, string itemUid, string lang, CancellationToken ct = default)
        {
            using var db = await _factory.CreateDbContextAsync(ct);
            // A read-only query that projects just the Native column; it returns null when the key
            // has no row.
            return await db.UserNativeOverrides
                .AsNoTracking()
                .Where(x => x.UserId == userId && x.LessonItemUid == itemUid && x.TransLang == lang)
                .Select(x => x.Native)
                .FirstOrDefaultAsync(ct);
        }

        public async Task UpsertAsync(string userId, string lessonUid, string itemUid,
            string lang, string? text, CancellationToken ct = default)
        {
            using var db = await _factory.CreateDbContextAsync(ct);

            // The row is loaded tracked so that it can be removed or modified and saved in this
            // context.
            var entity = await db.UserNativeOverrides
                .FirstOrDefaultAsync(x => x.UserId == userId && x.LessonItemUid == itemUid && x.TransLang == lang, ct);

            // Null or empty text clears the override: the row is deleted if present, otherwise the
            // call returns without saving.
            if (string.IsNullOrEmpty(text))
            {
                if (entity != null) { db.UserNativeOverrides.Remove(entity); await db.SaveChangesAsync(ct); }
                return;
            }

            if (entity == null)
            {
                db.UserNativeOverrides.Add(new Zalrator.Domain.Entities.UserNativeOverride
                {
                    UserId = userId,
                    LessonUid = lessonUid,
                    LessonItemUid = itemUid,
                    TransLang = lang,
                    Native = text
                });
            }
            else
            {
                // Changing the tracked entity is enough; SaveChangesAsync below writes only the
                // modified columns.
                entity.Native = text;
                entity.UpdatedAt = DateTime.UtcNow;
            }
            await db.SaveChangesAsync(ct);
        }

        public async Task UpdateSyncedAtAsync(string userId, string itemUid,
            string lang, DateTime syncedAt, CancellationToken ct = default)
        {
            using var db = await _factory.CreateDbContextAsync(ct);
            var entity = await db.UserNativeOverrides
                .FirstOrDefaultAsync(x => x.UserId == userId && x.LessonItemUid == itemUid && x.TransLang == lang, ct);
            // No row for the key means there is nothing to stamp, so nothing is saved.
            if (entity != null)
            {
                entity.SyncedAt = syncedAt;
                await db.SaveChangesAsync(ct);
            }
        }
    }
}
