/*
 * Stores and reads learning items, each identified by the five-part key of user, target language,
 * book (LBUid), source table and source id, in a local database through EF Core. Every method that
 * reads or writes opens its own short-lived LocalDbContext from the factory, so nothing tracked
 * survives between calls. Upserts find the existing row by that key and either update it or insert
 * a new one with fresh audit fields. List reads pass their results through AttachSourceEntities,
 * which fills SourceEntity from the loaders built in the constructor, resolves one nested level
 * for lesson items, and returns the list ordered by UpdatedAt.
 */
using Zalrator.Data;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Devices;

namespace RenraVel.Services.LocalRepositories
{
    public class LearningItemLocalRepository : ILearningItemRepository
    {
        private readonly IDbContextFactory<LocalDbContext> _factory;

        public LearningItemLocalRepository(IDbContextFactory<LocalDbContext> factory)
        {
            _factory = factory;

            // The keys are the SourceTable values that AttachSourceEntities can resolve. Each
            // loader queries its table for the given ids and returns the rows keyed by id and
            // boxed as object, so callers cast or type-test the result. A source table without an
            // entry here is left unresolved.
            _entityLoaders = new Dictionary<string, Func<LocalDbContext, List<string>, CancellationToken, Task<Dictionary<string, object>>>>
            {
                ["LessonItem"] = async (db, ids, ct) =>
                    await db.LessonItems
                            .Where(e => ids.Contains(e.LessonItemUid))
                            .ToDictionaryAsync(e => e.LessonItemUid, e => (object)e, ct),
                ["Word"] = async (db, ids, ct) =>
                    await db.Words
                            .Where(e => ids.Contains(e.WordId))
                            .ToDictionaryAsync(e => e.WordId, e => (object)e, ct)
            };
        }

        public async Task UpsertRangeAsync(IEnumerable<LearningItem> entities, CancellationToken ct = default)
        {
            // An input that is already a list is used as is, so new rows get their ids and audit
            // fields on the caller's own instances.
            var list = entities as IList<LearningItem> ?? entities.ToList();
            if (list.Count == 0) return;

            await using var db = await _factory.CreateDbContextAsync(ct);

            var userIds = list.Select(x => x.UserId).Distinct().ToArray();
            var targetLangs = list.Select(x => x.TargetLang).Distinct().ToArray();
            var lbUids = list.Select(x => x.LBUid).Distinct().ToArray();
            var sourceTables = list.Select(x => x.SourceTable).Distinct().ToArray();
            var sourceIds = list.Select(x => x.SourceId).Distinct().ToArray();

            // Each column is filtered on its own, so this can return rows whose combination of
            // values matches no input item. The map below is keyed on the full tuple, so only
            // exact matches are ever updated.
            var candidates = await db.LearningItems
                .Where(x => userIds.Contains(x.UserId)
                         && targetLangs.Contains(x.TargetLang)
                         && lbUids.Contains(x.LBUid)
                         && sourceTables.Contains(x.SourceTable)
                         && sourceIds.Contains(x.SourceId))
                .ToListAsync(ct);

            // ToDictionary throws if the store holds two rows with the same five-part key.
            var map = candidates.ToDictionary(
                x => (x.UserId, x.TargetLang, x.LBUid, x.SourceTable, x.SourceId),
                x => x
            );

            // New rows are added to the map, so a later input item with the same key updates the
            // row inserted for the earlier one instead of inserting another.
            foreach (var item in list)
            {
                var key = (item.UserId, item.TargetLang, item.LBUid, item.SourceTable, item.SourceId);
                // A matched row is tracked by this context, so changing its properties is enough
                // for SaveChangesAsync to write them. No Update call is needed.
                if (map.TryGetValue(key, out var existing))
                {

                    existing.IsArchived = item.IsArchived;
                    existing.UpdatedAt = DateTime.UtcNow;
                    existing.UpdatedBy = item.UserId;
                }
                else
                {
                    item.LearningItemUid = Guid.NewGuid().ToString();
                    // A new row always starts active, whatever IsArchived the input carried.
                    item.IsArchived = false;
                    item.CreatedAt = DateTime.UtcNow;
                    item.UpdatedAt = DateTime.UtcNow;
                    item.CreatedBy = item.UserId;
                    item.UpdatedBy = item.UserId;

                    await db.LearningItems.AddAsync(item, ct);
                    map[key] = item;
                }
            }

            // All inserts and updates for the batch go out in one SaveChangesAsync.
            await db.SaveChangesAsync(ct);
        }

        public async Task UpsertAsync(LearningItem item, CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);

            var existing = await db.LearningItems
                .FirstOrDefaultAsync(x =>
                    x.UserId == item.UserId &&
                    x.LBUid == item.LBUid &&
                    x.TargetLang == item.TargetLang &&
                    x.SourceTable == item.SourceTable &&
                    x.SourceId == item.SourceId, ct);

            // Only IsArchived and the update audit fields are copied from the input. The stored
            // row keeps its uid and creation fields.
            if (existing != null)
            {                
                existing.IsArchived = item.IsArchived;
                existing.UpdatedAt = DateTime.UtcNow;
                existing.UpdatedBy = item.UserId;

                // The row is already tracked. Update marks every property modified, so all columns
                // are written rather than just the changed ones.
                db.LearningItems.Update(existing);
            }
            else
            {
                item.LearningItemUid = Guid.NewGuid().ToString();
                item.IsArchived = false;
                item.CreatedAt = DateTime.UtcNow;
                item.UpdatedAt = DateTime.UtcNow;
                item.CreatedBy = item.UserId;
                item.UpdatedBy = item.UserId;

                await db.LearningItems.AddAsync(item, ct);
            }

            await db.SaveChangesAsync(ct);
        }


        public async Task SetArchivedAsync(string itemUid, bool isArchived, CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);
            // The entity comes from the context opened inside GetByUidAsync, which is disposed by
            // now. Update attaches it to this context as modified, so the whole row is saved,
            // including the new IsArchived. A uid that matches nothing is a silent no-op.
            var entity = await GetByUidAsync(itemUid, ct);
            if (entity is not null)
            {
                entity.IsArchived = isArchived;
                db.LearningItems.Update(entity);
                await db.SaveChangesAsync(ct);
            }
        }
        public async Task<LearningItem?> GetByUidAsync(string learningItemUid, CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);
            return await db.LearningItems
                .FirstOrDefaultAsync(x => x.LearningItemUid == learningItemUid, ct);
        }






        /// <summary>
        /// A source id maps to true when at least one of its rows in any book is not archived. For
        /// example, with ids [a, b], where a is archived in one book and active in another, and b
        /// has no rows, the result is {a: true, b: false}.
        /// </summary>
        public async Task<Dictionary<string, bool>> GetFavoriteStatusAcrossBooksAsync(string userId, string langTarget, string sourceTable, List<string> sourceIds, CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);

            var grouped = await db.LearningItems
                .Where(x => x.UserId == userId &&
                            x.TargetLang == langTarget &&
                            x.SourceTable == sourceTable &&
                            sourceIds.Contains(x.SourceId))
                .Select(x => new { x.SourceId, x.IsArchived })
                .GroupBy(x => x.SourceId)
                .ToDictionaryAsync(g => g.Key, g => g.Any(r => !r.IsArchived), ct);

            // Ids with no rows are filled in as false, so every requested id appears in the
            // result. Repeated ids are ignored by TryAdd.
            foreach (var id in sourceIds)
                grouped.TryAdd(id, false);

            return grouped;
        }


        /// <summary>
        /// Returns the books in which this source row is currently active. Archived rows are
        /// excluded, and ids are compared case-sensitively.
        /// </summary>
        public async Task<HashSet<string>> GetActiveBookIdsForItemAsync(string userId, string langTarget, string sourceTable, string sourceId, CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);

            var ids = await db.LearningItems
                .Where(x => x.UserId == userId &&
                            x.TargetLang == langTarget &&
                            x.SourceTable == sourceTable &&
                            x.SourceId == sourceId &&
                            !x.IsArchived)
                .Select(x => x.LBUid)
                .Distinct()
                .ToListAsync(ct);

            return ids.ToHashSet(StringComparer.Ordinal);
        }


        public async Task<List<string>> GetBookIdsForItemAsync(string userId, string langTarget, string sourceTable, string sourceId, CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);

            // User and language are filtered on the joined LearningBook, not on the item. Archived
            // items are included, and an item whose book row is absent is dropped by the inner
            // join.
            var lbIdsQuery = db.LearningItems
                .Join(db.LearningBooks,
                      lbi => lbi.LBUid,
                      lb => lb.LBUid,
                      (lbi, lb) => new { lbi, lb })
                .Where(x => x.lb.UserId == userId &&
                            x.lb.LangTarget == langTarget &&
                            x.lbi.SourceTable == sourceTable &&
                            x.lbi.SourceId == sourceId)
                .Select(x => x.lbi.LBUid);

            var lbIds = await lbIdsQuery.Distinct().ToListAsync(ct);

            return lbIds;
        }

        public async Task<List<LearningItem>> GetListBySourceIdsAsync(List<string> sourceIds, CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);
            // There is no user or book filter, so items from every user and book that reference
            // these source ids are returned.
            var items = await db.LearningItems
                                .Where(x => sourceIds.Contains(x.SourceId))
                                .ToListAsync(ct);

            await AttachSourceEntities(items, ct);

            return items;
        }
        public async Task<List<LearningItem>> GetListByUidsAsync(List<string> learningItemUids, CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);
            var items = await db.LearningItems
                                .Where(x => learningItemUids.Contains(x.LearningItemUid))
                                .ToListAsync(ct);

            await AttachSourceEntities(items, ct);
            return items;
        }

        public async Task<List<LearningItem>> GetListByUserBookAsync(string lbUid, bool allowNullSource, CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);

            // Only active items of the book are loaded before their sources are attached.
            var items = await db.LearningItems
                .Where(x => x.LBUid == lbUid && x.IsArchived == false)
                .ToListAsync(ct);

            items = await AttachSourceEntities(items, ct);

            // When null sources are not allowed, items whose source table has no loader or whose
            // source row was not found are removed. The ordering by UpdatedAt matches what
            // AttachSourceEntities already returned.
            if (!allowNullSource)
                items = items
                    .Where(x => x.SourceEntity != null)
                    .OrderBy(i => i.UpdatedAt)
                    .ToList();

            return items;
        }

        /// <summary>
        /// Built once per repository in the constructor and only read afterwards.
        /// </summary>
        private readonly Dictionary<string, Func<LocalDbContext, List<string>, CancellationToken, Task<Dictionary<string, object>>>> _entityLoaders;

        /// <summary>
        /// Items are changed in place, since SourceEntity, SourceType and a lesson item's own
        /// SourceEntity are set on them. The return value is a new list sorted by UpdatedAt. Items
        /// with no match keep whatever SourceEntity they already had.
        /// </summary>
        public async Task<List<LearningItem>> AttachSourceEntities(List<LearningItem> items, CancellationToken ct = default)
        {
            if (items.Count == 0)
                return items;

            await using var db = await _factory.CreateDbContextAsync(ct);

            // Items missing a table or id take no part in loading. Grouping by table lets each
            // loader run once with all of its ids.
            var grouped = items
                .Where(i => !string.IsNullOrEmpty(i.SourceTable) && !string.IsNullOrEmpty(i.SourceId))
                .GroupBy(i => i.SourceTable)
                .ToList();

            var sourceMaps = new Dictionary<string, Dictionary<string, object>>();
            foreach (var group in grouped)
            {
                if (!_entityLoaders.TryGetValue(group.Key, out var loader))
                    continue;

                // Ids are de-duplicated before the query, so items sharing a source row are served
                // from the same map entry.
                var ids = group.Select(i => i.SourceId).Distinct().ToList();
                sourceMaps[group.Key] = await loader(db, ids, ct);
            }

            foreach (var item in items)
            {
                if (item.SourceTable != null && item.SourceId != null &&
                    sourceMaps.TryGetValue(item.SourceTable, out var map) &&
                    map.TryGetValue(item.SourceId, out var entity))
                {
                    item.SourceEntity = entity;
                    if (entity is LessonItem lessonItem)
                    {
                        // The lesson item's ItemType enum is stored as its integer value.
                        item.SourceType = (int)lessonItem.ItemType;
                        // Only one nested level is resolved. If the lesson item's source is itself
                        // a lesson item, its own source is not loaded.
                        if (!string.IsNullOrEmpty(lessonItem.SourceTable) &&
                            !string.IsNullOrEmpty(lessonItem.SourceId) &&
                            _entityLoaders.TryGetValue(lessonItem.SourceTable, out var nestedLoader))
                        {
                            if (!sourceMaps.TryGetValue(lessonItem.SourceTable, out var nestedMap))
                            {
                                // The nested lookup keeps one map per table in sourceMaps and loads
                                // any id missing from it into that map.
                                nestedMap = new Dictionary<string, object>();
                                sourceMaps[lessonItem.SourceTable] = nestedMap;
                            }
                            if (!nestedMap.ContainsKey(lessonItem.SourceId))
                            {
                                // Missing nested ids are fetched one query at a time. An id that
                                // was already loaded, at the first level or for an earlier lesson
                                // item, is reused from the shared map. For example, a learning
                                // item pointing at Word w1 and a lesson item pointing at w1 share
                                // one lookup.
                                foreach (var kv in await nestedLoader(db, new List<string> { lessonItem.SourceId }, ct))
                                    nestedMap[kv.Key] = kv.Value;
                            }
                            // This looks up the map stored in sourceMaps, which is the same
                            // instance as nestedMap, so an id that no row matched simply leaves
                            // the lesson item's source unset.
                            if (sourceMaps[lessonItem.SourceTable].TryGetValue(lessonItem.SourceId, out var nestedEntity))
                            {
                                lessonItem.SourceEntity = nestedEntity;
                            }
                        }
                    }
                }
            }
            return items.OrderBy(i => i.UpdatedAt).ToList();
        }

        public async Task<List<LearningItem>> GetByLearningBookAsync(string learningBookUid, CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);
            // The rows are read without tracking and without attaching sources. Archived items are
            // included.
            return await db.Set<LearningItem>()
                .AsNoTracking()
                .Where(li => li.LBUid == learningBookUid)
                .ToListAsync(ct);
        }

        public async Task<List<string>> GetLessonUidsByLearningBookAsync(string learningBookUid, CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);
            // The join keeps only learning items whose SourceTable is exactly "LessonItem" and
            // whose source row exists. The result is the distinct, sorted lesson uids of those
            // rows.
            return await (
                from li in db.Set<LearningItem>().AsNoTracking()
                join lsi in db.Set<LessonItem>()
                    on li.SourceId equals lsi.LessonItemUid
                where li.LBUid == learningBookUid
                   && li.SourceTable == nameof(LessonItem)
                   && li.SourceId != null
                select lsi.LessonUid
            )
            .Where(uid => uid != null)
            .Select(uid => uid)
            .Distinct()
            .OrderBy(uid => uid)
            .ToListAsync(ct);
        }


        public async Task<List<LearningItem>> GetChangedListAsync(string userId, DateTime? since, string uid, CancellationToken ct = default)
        {
            return await Task.FromResult(new List<LearningItem>());
        }
    }
}
