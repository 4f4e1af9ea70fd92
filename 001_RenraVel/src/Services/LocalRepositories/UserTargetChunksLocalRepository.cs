/*
 * Stores per-user overrides of a lesson item's target chunks in the local database, keyed by user
 * id and lesson item uid. Each method creates and disposes its own context from the factory, so no
 * tracked state carries over between calls. UpsertAsync both writes and clears: a null or empty
 * value deletes the row, after which GetAsync returns null. UpdateSyncedAtAsync only stamps
 * SyncedAt on a row that already exists.
 */
using Zalrator.Data;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace RenraVel.Services.LocalRepositories
{
    public class UserTargetChunksLocalRepository : IUserTargetChunksRepository
    {
        private readonly IDbContextFactory<LocalDbContext> _factory;

        public UserTargetChunksLocalRepository(IDbContextFactory<LocalDbContext> factory)
        {
            _factory = factory;
        }

        public async Task<string?> GetAsync(string userId, string itemUid, CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);
            // AsNoTracking suits this read-only lookup, and FirstOrDefaultAsync yields null both
            // when no row matches and when the stored TargetChunks is null.
            return await db.UserTargetChunksOverrides.AsNoTracking()
                .Where(x => x.UserId == userId && x.LessonItemUid == itemUid)
                .Select(x => x.TargetChunks)
                .FirstOrDefaultAsync(ct);
        }

        public async Task UpsertAsync(string userId, string lessonUid, string itemUid, string? chunks, CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);
            // The row is loaded with tracking so that the removal or field edits below are picked
            // up by SaveChangesAsync.
            var existing = await db.UserTargetChunksOverrides
                .FirstOrDefaultAsync(x => x.UserId == userId && x.LessonItemUid == itemUid, ct);

            if (string.IsNullOrEmpty(chunks))
            {
                if (existing != null)
                {
                    db.UserTargetChunksOverrides.Remove(existing);
                    await db.SaveChangesAsync(ct);
                }
                return;
            }

            if (existing is null)
            {
                // lessonUid is written only on insert and never changed on update, and UpdatedAt
                // and SyncedAt are not set here.
                db.UserTargetChunksOverrides.Add(new UserTargetChunksOverride
                {
                    UserId         = userId,
                    LessonUid      = lessonUid,
                    LessonItemUid  = itemUid,
                    TargetChunks   = chunks
                });
            }
            else
            {
                existing.TargetChunks = chunks;
                existing.UpdatedAt    = DateTime.UtcNow;
            }
            await db.SaveChangesAsync(ct);
        }

        public async Task UpdateSyncedAtAsync(string userId, string itemUid, DateTime syncedAt, CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);
            var existing = await db.UserTargetChunksOverrides
                .FirstOrDefaultAsync(x => x.UserId == userId && x.LessonItemUid == itemUid, ct);
            // A missing row is ignored, so no record is created just to hold a sync time.
            if (existing != null)
            {
                existing.SyncedAt = syncedAt;
                await db.SaveChangesAsync(ct);
            }
        }
    }
}
