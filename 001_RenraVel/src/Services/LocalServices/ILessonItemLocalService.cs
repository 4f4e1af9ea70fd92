/*
 * Lesson item service over the local store, with some paths reaching the server too. Writes add,
 * update, upsert or delete items and their chunk or source data. Lookups by uid return straight
 * from local data. List queries return items for a lesson or for a set of uids, optionally with
 * their source sentences. Items are keyed by itemUid and grouped under a lessonUid scoped to a
 * userId, and list queries also take target and native language codes.
 */
using Zalrator.Domain.Entities;
using Zalrator.Application.Services;
using System.Threading;
using System.Threading.Tasks;

namespace RenraVel.Services.LocalServices
{
    public interface ILessonItemLocalService
    {
        Task RenewLessonWordAsync(Word word, string itemUid, CancellationToken ct = default);
        Task DeleteLessonItemAsync(LessonItem item, CancellationToken ct = default);

        /// <summary>
        /// Here onRemoteUpdated is optional and may be null; the overload further down takes no
        /// callback.
        /// </summary>
        Task<List<LessonItem>> GetListByLessonAsync(string userId, string lessonUid, string langTarget, string langNative, Action? onRemoteUpdated = null, CancellationToken ct = default);

        // ===== LocalEntities (원본 도메인 엔티티) =====

        // LessonItem 추가/갱신(수정됨 + 로컬 큐 등록)
        Task AddAsync(LessonItem item, CancellationToken ct = default);
        /// <summary>
        /// Batch form of AddAsync over any sequence of items.
        /// </summary>
        Task AddItemsAsync(IEnumerable<LessonItem> items, CancellationToken ct = default);
        Task UpdateAsync(LessonItem item, CancellationToken ct = default);
        Task UpsertAsync(LessonItem item, CancellationToken ct = default);
        Task UpsertRangeAsync(IEnumerable<LessonItem> entities, CancellationToken ct = default);
        /// <summary>
        /// Takes the full key (userId, lessonUid, itemUid), a language, and both target and native
        /// chunk strings in one call, with isOverride as a caller-chosen flag.
        /// </summary>
        Task UpdateChunksAsync(bool isOverride, string userId, string lessonUid, string itemUid, string transLang, string targetChunks, string native, string nativeChunks, CancellationToken ct = default);
        /// <summary>
        /// Unlike the other writes, this returns a string once the source table and id are recorded
        /// for the item.
        /// </summary>
        Task<string> UpdateSourceAsync(string itemUid, string sourceTable, string sourceID, CancellationToken ct = default);
        Task DeleteAsync(LessonItem item, CancellationToken ct = default);
        /// <summary>
        /// Removes every item of one lesson in a single call, scoped by userId.
        /// </summary>
        Task DeleteByLessonUidAsync(string userId, string lessonUid, CancellationToken ct = default);

        // ===== 조회(로컬 전용 경로: 즉시 반환) =====
        Task<LessonItem?> GetSentenceByUidAsync(string sentenceItemUid, CancellationToken ct = default);
        /// <summary>
        /// Narrows the sentence lookup to one target surface and may return null.
        /// </summary>
        Task<LessonItem?> GetBySurfaceAsync(string sentenceItemUid, string target, CancellationToken ct = default);

        // ===== 목록(서버→CloudReview→로컬 / 로컬 재조회) =====
        Task<List<LessonItem>> GetListForSourceSentenceAsync(List<LessonItem> items, CancellationToken ct = default);
        /// <summary>
        /// Takes item uids plus both language codes, unlike the source-sentence overload above,
        /// which takes items.
        /// </summary>
        Task<List<LessonItem>> GetListWithSourcesAsync(List<string> itemUids, string langTarget, string langNative, CancellationToken ct = default);
        // (권장) userId 우선
        Task<List<LessonItem>> GetListByLessonAsync(string userId, string lessonUid, string langTarget, string langNative, CancellationToken ct = default);
        /// <summary>
        /// Maps many lesson uids to their item uids in one call.
        /// </summary>
        Task<List<string>> GetUidsByLessonUids(List<string> lessonUids, CancellationToken ct = default);
        // uid로만 존재 확인/조인용 최소 정보 (uid, joinUid, 타입)
        Task<List<(string itemUid, string? joinUid, LessonItemType lessonItemType)>> GetListByUidsAsync(IEnumerable<string> itemUids, CancellationToken ct = default);
    }
}
