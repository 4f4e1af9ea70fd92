/*
 * Declares storage for learning items: upserts, archive toggling, and lookups by uid, source ids
 * or book. Per-user checks locate one source row, given by table name and id, within a target
 * language across books. AttachSourceEntities takes and returns an item list, so it fits after any
 * list load in a call chain.
 */
using Zalrator.Domain.Entities;

namespace Zalrator.Domain.Interfaces;

public interface ILearningItemRepository
{
    Task UpsertRangeAsync(IEnumerable<LearningItem> entities, CancellationToken ct = default);
    Task UpsertAsync(LearningItem item, CancellationToken ct = default);
    Task SetArchivedAsync(string itemUid, bool isArchived, CancellationToken ct = default);
    Task<LearningItem> GetByUidAsync(string learningItemUid, CancellationToken ct = default);
    /// <summary>
    /// Takes many sourceIds in one call and returns a string-to-bool map, one request instead of
    /// one per source.
    /// </summary>
    Task<Dictionary<string, bool>> GetFavoriteStatusAcrossBooksAsync(string userId, string langTarget, string sourceTable, List<string> sourceIds, CancellationToken ct = default);
    /// <summary>
    /// Returns a HashSet, while GetBookIdsForItemAsync returns a List for the same five arguments.
    /// </summary>
    Task<HashSet<string>> GetActiveBookIdsForItemAsync(string userId, string langTarget, string sourceTable, string sourceId, CancellationToken ct = default);
    Task<List<string>> GetBookIdsForItemAsync(string userId, string langTarget, string sourceTable, string sourceId, CancellationToken ct = default);
    Task<List<LearningItem>> GetListBySourceIdsAsync(List<string> sourceIds, CancellationToken ct = default);
    Task<List<LearningItem>> GetListByUidsAsync(List<string> learningItemUids, CancellationToken ct = default);
    Task<List<LearningItem>> GetListByUserBookAsync(string lbUid, bool allowNullSource, CancellationToken ct = default);
    Task<List<LearningItem>> AttachSourceEntities(List<LearningItem> items, CancellationToken ct = default);
    Task<List<LearningItem>> GetByLearningBookAsync(string learningBookUid, CancellationToken ct = default);
    Task<List<string>> GetLessonUidsByLearningBookAsync(string learningBookUid, CancellationToken ct = default);
    Task<List<LearningItem>> GetChangedListAsync(string userId, DateTime? since, string uid, CancellationToken ct = default);

}
