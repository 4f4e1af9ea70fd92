/*
 * Reads and writes LessonItem rows in the local EF Core database, and every public method creates
 * its own LocalDbContext from the injected factory and disposes it before returning. Writes
 * include upserts that copy incoming values over stored rows while keeping the stored SyncedAt,
 * plain adds and updates, a physical delete, and a soft delete that only sets IsToDelete.
 * ReplaceAllByLessonUidAsync swaps a whole lesson's items inside one transaction. Reads are mostly
 * no-tracking queries, some projected into partial LessonItem objects or tuples, and two list
 * methods attach a source Word, Phrase or LessonItem chosen by each item's SourceTable string. No
 * context outlives a call, so returned entities are not tracked by any live context.
 */
using Zalrator.Domain.Entities;
using Zalrator.Domain.Enums;
using Zalrator.Domain.Interfaces;
using Microsoft.EntityFrameworkCore;
using System.Linq;

namespace RenraVel.Services.LocalRepositories;
public class LessonItemLocalRepository: ILessonItemRepository
{
        /// <summary>
        /// A factory rather than one injected context, so each call gets a fresh context and
        /// concurrent calls never share one change tracker.
        /// </summary>
        private readonly IDbContextFactory<Zalrator.Data.LocalDbContext> _factory;
        public LessonItemLocalRepository(IDbContextFactory<Zalrator.Data.LocalDbContext> factory)
        {
            _factory = factory;
        }
        public async Task UpsertAsync(LessonItem entity, CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);

            // Tracked query, so the values copied onto existing below are detected and written by
            // SaveChangesAsync.
            var existing = await db.LessonItems
                .FirstOrDefaultAsync(x => x.LessonItemUid == entity.LessonItemUid, ct);

            if (existing == null)
            {
                // New uid: the incoming entity is inserted as given, including its own SyncedAt
                // value.
                await db.LessonItems.AddAsync(entity, ct);
            }
            else if (entity.UpdatedAt > existing.UpdatedAt)
            {
                // Reached only when the incoming UpdatedAt is strictly newer; with equal or older
                // timestamps nothing changes and the save writes nothing. The stored SyncedAt is
                // read before SetValues overwrites it, and a null one falls back to the incoming
                // UpdatedAt, so a never-synced row is stamped as synced at that update time.
                var syncedAt = existing.SyncedAt ?? entity.UpdatedAt;
                // Copies the incoming property values onto the tracked row, and only properties
                // whose values differ are marked modified.
                db.Entry(existing).CurrentValues.SetValues(entity);
                existing.SyncedAt = syncedAt;
            }
            await db.SaveChangesAsync(ct);
        }
        public async Task UpsertRangeAsync(IEnumerable<LessonItem> entities, CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);
            // entities is enumerated here and again in the loop, so a lazily built sequence would
            // be evaluated twice; pass a materialized collection.
            var lessonUids = entities.Select(e => e.LessonItemUid).ToList();

            // One query fetches every stored row whose uid is in the batch, keyed by uid for the
            // lookups in the loop.
            var existing = await db.LessonItems
                .Where(x => lessonUids.Contains(x.LessonItemUid))
                .ToDictionaryAsync(x => x.LessonItemUid, ct);

            foreach (var entity in entities)
            {
                // Unlike UpsertAsync there is no UpdatedAt comparison here: every matched row is
                // overwritten by the incoming values, keeping only its earlier SyncedAt (or the
                // incoming UpdatedAt when that was null).
                if (existing.TryGetValue(entity.LessonItemUid, out var x))
                {
                    // UPDATE
                    var syncedAt = x.SyncedAt ?? entity.UpdatedAt;
                    db.Entry(x).CurrentValues.SetValues(entity);
                    x.SyncedAt = syncedAt;
                }
                else
                {
                    // INSERT
                    await db.LessonItems.AddAsync(entity, ct);
                }
            }

            await db.SaveChangesAsync(ct);
        }

        /// <summary>
        /// Gives the callback a fresh context and disposes it once the callback's task completes,
        /// so the callback must not keep the context or query results that need it afterwards.
        /// </summary>
        public async Task WithContextAsync(Func<Zalrator.Data.LocalDbContext, Task> work, CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);
            await work(db);
        }

        public Task ReplaceAllByLessonUidAsync(string lessonUid, IEnumerable<LessonItem> newItems, CancellationToken ct = default)
        => WithContextAsync(async db =>
        {
            // Delete and insert share one transaction; if anything throws before CommitAsync,
            // disposing the uncommitted transaction rolls back both steps, so the lesson keeps its
            // old items.
            using var tx = await db.Database.BeginTransactionAsync(ct);

            var existing = await db.LessonItems
                .Where(x => x.LessonUid == lessonUid)
                .ToListAsync(ct);

            // Rows are physically removed here, unlike the IsToDelete flag set by
            // DeleteByLessonUidAsync, and the deletion is flushed before the new items are added.
            db.LessonItems.RemoveRange(existing);
            await db.SaveChangesAsync(ct);

            await db.LessonItems.AddRangeAsync(newItems, ct);
            await db.SaveChangesAsync(ct);

            await tx.CommitAsync(ct);
        }, ct);
        public async Task AddAsync(LessonItem item, CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);
            await db.LessonItems.AddAsync(item, ct);
            await db.SaveChangesAsync(ct);
        }

        public async Task AddItemsAsync(IEnumerable<LessonItem> items, CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);
            foreach (var item in items)
            {
                // Navigation properties are cleared so AddRange inserts only these items and not
                // related Lesson, Sentence or source objects. Without a loaded Sentence the
                // foreign key is dropped too: an item with SentenceItemUid "s1" and Sentence null
                // is stored with no sentence link. This changes the caller's objects.
                if (item.Sentence == null) item.SentenceItemUid = null;
                item.Lesson = null;
                item.Sentence = null;
                item.SourceEntity = null;
            }
            await db.LessonItems.AddRangeAsync(items, ct);
            await db.SaveChangesAsync(ct);
        }

        public async Task UpdateAsync(LessonItem item, CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);
            item.TargetChunks = item.TargetChunks;
            item.NativeChunks = item.NativeChunks;

            // Update attaches the detached item and marks all of its properties modified, so the
            // whole row is overwritten with the caller's values.
            db.LessonItems.Update(item);
            await db.SaveChangesAsync(ct);
        }

        public async Task UpdateTargetChunksAsync(string userId, string itemUid, string targetChunks, CancellationToken ct = default)
        {
            // The timestamp is taken in UTC before the lookup, so UpdatedAt reflects when the call
            // began.
            var now = DateTime.UtcNow;
            await using var db = await _factory.CreateDbContextAsync(ct);
            var item = await db.LessonItems.FirstOrDefaultAsync(i => i.LessonItemUid == itemUid, ct);

            // An unknown uid is ignored silently, with no save and no error.
            if (item != null)
            {
                // Null chunks are stored as an empty string.
                item.TargetChunks = targetChunks ?? string.Empty;
                item.UpdatedAt= now;
                item.UpdatedBy = userId;

                await db.SaveChangesAsync(ct);
            }
        }

        public async Task UpdateSyncedAtAsync(string userId, string itemUid, DateTime syncedAt, CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);
            var item = await db.LessonItems.FirstOrDefaultAsync(x => x.LessonItemUid == itemUid, ct);

            if (item != null)
            {
                // UpdatedAt and SyncedAt get the same value, so the row no longer compares as
                // changed after its last sync.
                item.UpdatedAt = syncedAt;
                item.UpdatedBy = userId;
                item.SyncedAt = syncedAt;
                await db.SaveChangesAsync(ct);
            }
        }

        public async Task<string> UpdateSourceAsync(string itemUid, string sourceTable, string sourceID, CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);
            var item = await db.LessonItems.FirstOrDefaultAsync(i => i.LessonItemUid == itemUid);
            // Only the source reference changes; UpdatedAt and UpdatedBy keep their previous
            // values.
            if (item != null)
            {
                item.SourceTable = sourceTable;
                item.SourceId = sourceID;
                await db.SaveChangesAsync(ct);
                // Returns the owning lesson's uid for the updated item, or an empty string when no
                // item has that uid.
                return item.LessonUid;
            }
            return "";
        }

    public async Task<IReadOnlyList<LessonItem>> FindSentenceItemsContainingAsync(
                string langTarget, string surface, string lemma, CancellationToken ct)
    {
        return new List<LessonItem>();
    }


    public async Task DeleteAsync(LessonItem item, CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);
            // Remove attaches the given detached instance and marks it deleted, so the row is
            // physically removed if its key exists.
            db.LessonItems.Remove(item);
            await db.SaveChangesAsync(ct);
        }

        public async Task DeleteByLessonUidAsync(string userId, string lessonUid, CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);
            // Soft delete: rows stay in the table with IsToDelete set. GetListByLessonAsync hides
            // them, while ListByLessonAsync, GetUidsByLessons and the uid lookups still return
            // them.
            var item = await db.LessonItems.Where(x => x.LessonUid == lessonUid).ToListAsync(ct);
            // With no matching rows nothing is saved.
            if (item.Count>0)
            {
                item.ForEach(x =>
                {
                    x.IsToDelete = true;
                    x.UpdatedBy = userId;
                    // DateTime.UtcNow is read once per item, so items in one call can carry
                    // slightly different UpdatedAt values.
                    x.UpdatedAt = DateTime.UtcNow;
                });
                await db.SaveChangesAsync(ct);
            }
        }


    public async Task<LessonItem?> FindUserWordAsync(string lessonUid, string? sentenceLessonItemUid, string sourceTable, string sourceId, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        // A null sentenceLessonItemUid is translated to an IS NULL test, so it matches only items
        // with no sentence link.
        return await db.LessonItems
            .AsNoTracking()
            .Where(x =>
                x.LessonUid == lessonUid &&
                x.SentenceItemUid == sentenceLessonItemUid &&
                x.SourceTable == sourceTable &&
                x.SourceId == sourceId
            )
            .FirstOrDefaultAsync(ct);
    }






    public async Task<string?> GetAsync(string itemUid, CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);
            // Returns just TargetChunks, and null both when the item is missing and when its
            // chunks are null.
            return await db.LessonItems
                .AsNoTracking()
                .Where(x => x.LessonItemUid == itemUid)
                .Select(x => x.TargetChunks)
                .FirstOrDefaultAsync(ct);
        }

        public async Task<LessonItem?>  GetByUidAsync(string itemUid, CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);
            return await db.LessonItems
                .AsNoTracking()
                .Where(x => x.LessonItemUid == itemUid)
                .FirstOrDefaultAsync(ct);
        }

        public async Task<LessonItem?> GetBySurfaceAsync(string sentenceItemUid, string surface, CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);
            // Matches the surface against the whole TargetChunks value exactly, not as a
            // substring.
            return await db.LessonItems
                .AsNoTracking()
                .Where(x => x.SentenceItemUid == sentenceItemUid && x.TargetChunks == surface)
                .FirstOrDefaultAsync(ct);
        }

        public async Task<LessonItem?> GetBySentenceUidAsync(string sentenceItemUid, CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);
            // Compares the argument with LessonItemUid, not SentenceItemUid, and the returned
            // entity comes from a tracking query.
            return await db.LessonItems.FirstOrDefaultAsync(x => x.LessonItemUid == sentenceItemUid, ct);
        }

        public async Task<IReadOnlyList<LessonItem>> GetByUidsAndTypeAsync(
            IEnumerable<string> uids, LessonItemType type, CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);
            // uids is translated into an IN list, and items of other types are left out even when
            // their uid matches.
            return await db.LessonItems
                .Where(x => uids.Contains(x.LessonItemUid) && x.ItemType == type)
                .ToListAsync(ct);
        }

        public async Task<IReadOnlyList<LessonItem>> GetListByLessonAsync(string lessonUid, CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);
            // Soft-deleted items are excluded, and results are grouped by ItemType and then
            // ordered by OrderNo within each type.
            return await db.LessonItems
                .AsNoTracking()
                .Where(i => i.LessonUid == lessonUid && i.IsToDelete == false)
                .OrderBy(i => i.ItemType)
                .ThenBy(i => i.OrderNo)
                .ToListAsync(ct);
        }

        public async Task<IReadOnlyList<LessonItem>> GetListWithSourcesAsyncOld(List<string> itemUids, CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);
            // Loads the items and then issues separate lookups per item for its sentence and its
            // source entity, so database round trips grow with the number of items.
            var items = await db.LessonItems.Where(i => itemUids.Contains(i.LessonItemUid)).ToListAsync(ct);

            foreach (var item in items)
            {
                // Load sentence if exists
                if (item.SentenceItemUid is not null)
                    item.Sentence = await db.LessonItems.FindAsync(item.SentenceItemUid);

                // load source entity for local version (sentences are stored as phrases too)
                switch (item.SourceTable)
                {
                    // A SourceTable value not covered by a case leaves SourceEntity unset, and
                    // "Sentence" sources are read from the Phrases table.
                    case "LessonItem":
                        item.SourceEntity = await db.LessonItems.FindAsync(new object[] { item.SourceId }, ct);
                        break;
                    case "Word":
                        item.SourceEntity = await db.Words.FindAsync(new object[] { item.SourceId }, ct);
                        break;
                    case "Phrase": // look for words or adapted segments
                        item.SourceEntity = await db.Phrases.FindAsync(new object[] { item.SourceId }, ct);
                        break;
                    case "Sentence":
                        item.SourceEntity = await db.Phrases.FindAsync(new object[] { item.SourceId }, ct);
                        break;
                }
            }
            return items;
        }

        public async Task<IReadOnlyList<LessonItem>> GetListWithSourcesAsync(List<string> itemUids, CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);
            // Sentences come in with the item query through Include, and sources are then fetched
            // with one query per source table instead of one per item.
            var items = await db.LessonItems
                .Where(i => itemUids.Contains(i.LessonItemUid))
                .Include(i => i.Sentence)
                .ToListAsync(ct);

            // Source ids are split by SourceTable; for example, three Word items and two Phrase
            // items give lists of three and two ids, and the other two lists stay empty.
            var lessonItemSourceIds = items.Where(i => i.SourceTable is "LessonItem").Select(i => i.SourceId).ToList();
            var wordSourceIds = items.Where(i => i.SourceTable is "Word").Select(i => i.SourceId).ToList();
            var phraseSourceIds = items.Where(i => i.SourceTable is "Phrase").Select(i => i.SourceId).ToList();
            var sentenceSourceIds = items.Where(i => i.SourceTable is "Sentence").Select(i => i.SourceId).ToList();

            var lessonDict = await db.LessonItems.Where(x => lessonItemSourceIds.Contains(x.LessonItemUid)).ToDictionaryAsync(x => x.LessonItemUid, ct);
            var wordDict = await db.Words.Where(x => wordSourceIds.Contains(x.WordId)).ToDictionaryAsync(x => x.WordId, ct);
            var phraseDict = await db.Phrases.Where(x => phraseSourceIds.Contains(x.PhraseId)).ToDictionaryAsync(x => x.PhraseId, ct);
            // "Sentence" sources are looked up in Phrases by PhraseId, the same table as "Phrase".
            var sentenceDict = await db.Phrases.Where(x => sentenceSourceIds.Contains(x.PhraseId)).ToDictionaryAsync(x => x.PhraseId, ct);
            foreach (var item in items)
            {
                switch (item.SourceTable)
                {
                    case "LessonItem":
                        // A SourceId with no matching row, or an unknown SourceTable, leaves
                        // SourceEntity unset.
                        if (lessonDict.TryGetValue(item.SourceId, out var li))
                            item.SourceEntity = li;
                        break;
                    case "Word":
                        if (wordDict.TryGetValue(item.SourceId, out var w))
                            item.SourceEntity = w;
                        break;
                    case "Phrase":
                        if (phraseDict.TryGetValue(item.SourceId, out var p))
                            item.SourceEntity = p;
                        break;
                    case "Sentence":
                        if (sentenceDict.TryGetValue(item.SourceId, out var s))
                            item.SourceEntity = s;
                        break;
                }
            }
            return items;
        }


    public async Task<IReadOnlyList<string>> GetUidsByLessons(List<string> lessonUids, CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);
            // Soft-deleted items are included.
            return await db.LessonItems.AsNoTracking()
                .Where(l => lessonUids.Contains(l.LessonUid))
                .Select(i => i.LessonItemUid)
                .ToListAsync(ct);
        }

        public async Task<IReadOnlyList<(string ItemUid, string TargetChunks, LessonItemType ItemType)>> GetListByUidsAsync(
            IEnumerable<string> itemUids, CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);
            // Uids are sent in batches of 2000 to keep each IN list bounded; 4500 uids give three
            // queries of 2000, 2000 and 500.
            const int chunkSize = 2000;
            // An input that is already a list is used as is, and any other sequence is
            // materialized once.
            var uidList = itemUids as IList<string> ?? itemUids.ToList();
            var results = new List<(string, string, LessonItemType)>();
            for (int i = 0; i < uidList.Count; i += chunkSize)
            {
                var chunk = uidList.Skip(i).Take(chunkSize).ToList();
                var rows = await db.LessonItems.AsNoTracking()
                    .Where(l => chunk.Contains(l.LessonItemUid))
                    .Select(r => new  { r.LessonItemUid, r.TargetChunks, r.ItemType })
                    .ToListAsync(ct);

                // Null chunks become an empty string, and uids with no row are simply absent from
                // the results.
                foreach (var r in rows)
                    results.Add((r.LessonItemUid, r.TargetChunks ?? "", r.ItemType));
            }
            return results;
        }
        public async Task<IReadOnlyList<LessonItem>> ListByLessonAsync(
            string lessonUid, CancellationToken ct = default) { 
            await using var db = await _factory.CreateDbContextAsync(ct);
            // Soft-deleted items are included, and the uid breaks ties between equal OrderNo
            // values so the order is stable.
            return await db.LessonItems
                .AsNoTracking()
                .Where(i => i.LessonUid == lessonUid)
                .OrderBy(i => i.OrderNo)
                .ThenBy(i => i.LessonItemUid)
                .Select(i => new LessonItem
                {
                    LessonItemUid = i.LessonItemUid,
                    ItemType = i.ItemType,
                    TargetChunks = i.TargetChunks,
                    Speaker = i.Speaker,
                    OrderNo = i.OrderNo
                })
                .ToListAsync(ct);
        }

        public async Task<LessonItem?> GetRWDtoByUidAsync(string itemUid, CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);
            return await db.LessonItems
                .AsNoTracking()
                .Where(i => i.LessonItemUid == itemUid)
                .Select(i => new LessonItem()
                {
                    LessonItemUid = i.LessonItemUid,
                    ItemType = i.ItemType,
                    TargetChunks = i.TargetChunks,
                    Speaker = i.Speaker,
                    OrderNo = i.OrderNo
                })
                .FirstOrDefaultAsync(ct);
        }

        public async Task<List<string>> GetMissingLessonItemUidsAsync(
            IEnumerable<string> lessonItemUids,
            CancellationToken ct = default)
        {
            // Blank uids are dropped and duplicates are removed with ordinal comparison before
            // querying.
            var uids = lessonItemUids
                .Where(x => !string.IsNullOrWhiteSpace(x))
                .Distinct(System.StringComparer.Ordinal)
                .ToList();

            if (uids.Count == 0) return new List<string>();

            await using var db = await _factory.CreateDbContextAsync(ct);

            var found = await db.LessonItems
                .Where(x => uids.Contains(x.LessonItemUid))
                .Select(x => x.LessonItemUid)
                .ToListAsync(ct);

            var foundSet = found.ToHashSet(System.StringComparer.Ordinal);

            // Returns requested uids with no stored row, in input order; for example ["a","a","
            // ","b"] with only "a" stored gives ["b"].
            return uids.Where(x => !foundSet.Contains(x)).ToList();
        }

        public async Task<List<string>> ResolveLessonUidsByLessonItemUidsAsync(
            IReadOnlyCollection<string> lessonItemUids,
            CancellationToken ct = default)
        {
            // A null input is treated as empty and returns an empty list without opening a
            // context.
            var ids = lessonItemUids?.Where(x => !string.IsNullOrWhiteSpace(x)).Distinct().ToArray() ?? [];
            if (ids.Length == 0) return new List<string>();

            await using var db = await _factory.CreateDbContextAsync(ct);

            // SQLite/EF-provider dependent chunking
            const int chunkSize = 1000;

            // The set removes lesson uids repeated across batches, so its order, and the order of
            // the returned list, is not meaningful.
            var result = new HashSet<string>(StringComparer.Ordinal);

            for (int i = 0; i < ids.Length; i += chunkSize)
            {
                var chunk = ids.Skip(i).Take(chunkSize).ToArray();

                var lessonUids = await db.LessonItems
                    .AsNoTracking()
                    .Where(x => chunk.Contains(x.LessonItemUid))
                    .Select(x => x.LessonUid)
                    .Distinct()
                    .ToListAsync(ct);

                // Blank lesson uids are dropped.
                foreach (var u in lessonUids)
                    if (!string.IsNullOrWhiteSpace(u))
                        result.Add(u!);
            }

            return result.ToList();
        }

        public async Task<List<LessonItem>> GetChangedListAsync(string userId, DateTime? since, string lbUid, CancellationToken ct = default)
        {
            return await Task.FromResult(new List<LessonItem>());
        }
}
