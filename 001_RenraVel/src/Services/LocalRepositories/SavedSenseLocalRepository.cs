/*
 * Keeps saved word senses in the local database, one row per DedupKey, and hands them to a sync
 * step. Upsert inserts the given entity or copies its fields onto the stored row and clears
 * SyncedAt so the row is pending again. LoadPendingBatchAsync returns unsynced rows, least
 * recently updated first. After the caller pushes them, MarkSyncedAsync stamps those keys with the
 * sync time.
 */
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using Zalrator.Data;
using Microsoft.EntityFrameworkCore;

namespace RenraVel.Services.LocalRepositories
{
    public sealed class SavedSenseLocalRepository : ISavedSenseLocalRepository
    {
        private readonly LocalDbContext _db;
        public SavedSenseLocalRepository(LocalDbContext db) => _db = db;

        /// <summary>
        /// On insert, e is added as given, with whatever UpdatedAt and SyncedAt the caller set. On
        /// update, only the fields copied below change, and all others keep their stored values.
        /// </summary>
        public async Task UpsertLocalAsync(SavedSenseLocal e, CancellationToken ct)
        {
            var existing = await _db.Set<SavedSenseLocal>()
                .FirstOrDefaultAsync(x => x.DedupKey == e.DedupKey, ct);

            if (existing is null)
            {
                _db.Add(e);
            }
            else
            {
                existing.LangTarget = e.LangTarget;
                existing.LangNative = e.LangNative;
                existing.LessonUid = e.LessonUid;
                existing.SentenceLessonItemUid = e.SentenceLessonItemUid;

                existing.LexemeKey = e.LexemeKey;
                existing.Surface = e.Surface;
                existing.Lemma = e.Lemma;

                existing.SenseKey = e.SenseKey;
                existing.SenseIndex = e.SenseIndex;
                existing.PartOfSpeech = e.PartOfSpeech;
                existing.Meaning = e.Meaning;
                existing.Definition = e.Definition;
                existing.SenseJson = e.SenseJson;

                // Clearing SyncedAt puts the row back into LoadPendingBatchAsync results, even if
                // it was synced before.
                existing.UpdatedAt = DateTime.UtcNow;
                existing.SyncedAt = null;
            }

            await _db.SaveChangesAsync(ct);
        }

        public Task<List<SavedSenseLocal>> LoadPendingBatchAsync(int take, CancellationToken ct)
        {
            return _db.SavedSenseLocals
                .Where(x => x.SyncedAt == null)
                .OrderBy(x => x.UpdatedAt)
                .Take(take)
                .ToListAsync(ct);
        }

        public async Task MarkSyncedAsync(IEnumerable<string> dedupKeys, DateTime syncedAt, CancellationToken ct)
        {
            // Duplicate keys are removed, and an empty list returns before any query or save.
            var keyList = dedupKeys.Distinct().ToList();
            if (keyList.Count == 0) return;

            // Keys with no stored row are skipped without error.
            var rows = await _db.Set<SavedSenseLocal>()
                .Where(x => keyList.Contains(x.DedupKey))
                .ToListAsync(ct);

            foreach (var r in rows)
                r.SyncedAt = syncedAt;

            await _db.SaveChangesAsync(ct);
        }
    }
}
