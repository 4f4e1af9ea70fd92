/*
 * Declares storage for lesson items: single and bulk upserts, adds and updates, and a replace-all
 * for one lesson. Targeted updates cover target chunks, synced time and source, alongside deletes
 * and reads by uid, lesson, sentence item, type or source. Writes and deletes scoped by userId sit
 * beside reads that take only uids. GetListByUidsAsync returns light tuples of uid, target chunks
 * and type rather than full entities.
 */
using Zalrator.Domain.Entities;

namespace Zalrator.Domain.Interfaces;

public interface ILessonItemRepository
{
    Task UpsertAsync(LessonItem entity, CancellationToken ct = default);
    Task UpsertRangeAsync(IEnumerable<LessonItem> entities, CancellationToken ct = default);
    /// <summary>
    /// Takes the whole new item set for one lesson in a single call and needs no userId, unlike
    /// DeleteByLessonUidAsync.
    /// </summary>
    Task ReplaceAllByLessonUidAsync(string lessonUid, IEnumerable<LessonItem> newItems, CancellationToken ct = default);
    Task AddAsync(LessonItem item, CancellationToken ct = default);
    Task AddItemsAsync(IEnumerable<LessonItem> items, CancellationToken ct = default);
    Task UpdateAsync(LessonItem item, CancellationToken ct = default);
    Task UpdateTargetChunksAsync(string userId, string itemUid, string targetChunks, CancellationToken ct = default);
    Task UpdateSyncedAtAsync(string userId, string itemUid, DateTime syncedAt, CancellationToken ct = default);
    /// <summary>
    /// Returns a string, unlike the other update methods here, which return no value.
    /// </summary>
    Task<string> UpdateSourceAsync(string itemUid, string sourceTable, string sourceID, CancellationToken ct = default);
    /// <summary>
    /// The search key is a surface form plus a lemma within a target language, and the cancellation
    /// token is required.
    /// </summary>
    Task<IReadOnlyList<LessonItem>> FindSentenceItemsContainingAsync(string langTarget, string surface, string lemma, CancellationToken ct);
    Task DeleteAsync(LessonItem item, CancellationToken ct = default);
    Task DeleteByLessonUidAsync(string userId, string lessonUid, CancellationToken ct = default);
    Task<LessonItem> FindUserWordAsync(string lessonUid, string sentenceLessonItemUid, string sourceTable, string sourceId, CancellationToken ct = default);
    /// <summary>
    /// Returns a string, whereas GetByUidAsync returns the LessonItem for the same uid.
    /// </summary>
    Task<string> GetAsync(string itemUid, CancellationToken ct = default);
    Task<LessonItem> GetByUidAsync(string itemUid, CancellationToken ct = default);
    Task<LessonItem> GetBySurfaceAsync(string sentenceItemUid, string surface, CancellationToken ct = default);
    Task<LessonItem> GetBySentenceUidAsync(string sentenceItemUid, CancellationToken ct = default);
    Task<IReadOnlyList<LessonItem>> GetByUidsAndTypeAsync(IEnumerable<string> uids, LessonItemType type, CancellationToken ct = default);
    Task<IReadOnlyList<LessonItem>> GetListByLessonAsync(string lessonUid, CancellationToken ct = default);
    Task<IReadOnlyList<LessonItem>> GetListWithSourcesAsync(List<string> itemUids, CancellationToken ct = default);
    Task<IReadOnlyList<string>> GetUidsByLessons(List<string> lessonUids, CancellationToken ct = default);
    Task<IReadOnlyList<(string ItemUid, string TargetChunks, LessonItemType ItemType)>> GetListByUidsAsync(IEnumerable<string> itemUids, CancellationToken ct = default);
    Task<LessonItem> GetRWDtoByUidAsync(string itemUid, CancellationToken ct = default);
    Task<IReadOnlyList<LessonItem>> ListByLessonAsync(string lessonUid, CancellationToken ct = default);
    Task<List<string>> GetMissingLessonItemUidsAsync(IEnumerable<string> lessonItemUids, CancellationToken ct = default);
    Task<List<string>> ResolveLessonUidsByLessonItemUidsAsync(IReadOnlyCollection<string> lessonItemUids, CancellationToken ct = default);
    /// <summary>
    /// Besides userId and an optional since, it also takes a lessonUid.
    /// </summary>
    Task<List<LessonItem>> GetChangedListAsync(string userId, DateTime? since, string lessonUid, CancellationToken ct = default);
}
