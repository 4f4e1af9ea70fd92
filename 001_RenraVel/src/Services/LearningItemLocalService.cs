/*
 * Serves a user's learning items from the local store and keeps them in step with the server.
 * Writes upsert locally and then pass the item's DTO to the item sync service. Reads add
 * translations and native voice to items that point at lesson items. Book downloads pull in any
 * lessons whose lesson items are absent locally. GetListBySourceIdsAsync, GetListByUidsAsync,
 * GetListByUserBookAsync and AttachSourceEntities all end in FillNative, which edits the loaded
 * entities in place.
 */
using Zalrator.Contracts.Extensions;
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using RenraVel.Helpers;
using RenraVel.Models;
using RenraVel.Services.LocalRepositories;
using RenraVel.Services.Remote;
using RenraVel.Services.Sync;

namespace RenraVel.Services
{
    public class LearningItemLocalService: ILearningItemLocalService
    {
        private readonly ILearningItemRepository _localRepo;
        private readonly ILearningItemSyncService _itemSync;
        private readonly ITranslationService _transService;
        private readonly ISyncStateRepository<LearningItem> _syncRepo;
        private readonly ISyncQueueRepository _syncQueue;
        private readonly ILessonItemRepository _lessonItemRepo;
        /// <summary>
        /// _lessonItemRepo, _lessonItemApi, _lessonSync and _lessonItemSync serve only
        /// EnsureLearningBookDependenciesAsync.
        /// </summary>
        private readonly ILessonItemApiClient _lessonItemApi;
        private readonly ILessonSyncService _lessonSync;
        private readonly ILessonItemSyncService _lessonItemSync;
        public LearningItemLocalService(
        ILearningItemRepository local, ILearningItemSyncService itemSync, ITranslationService translationService, ISyncStateRepository<LearningItem> syncRepo, ISyncQueueRepository syncQueue,ILessonItemRepository lessonItemRepo, ILessonItemApiClient lessonItemApi, ILessonSyncService lessonSync, ILessonItemSyncService lessonItemSync)
        {
            _localRepo = local;
            _itemSync = itemSync;
            _transService = translationService;
            _syncRepo = syncRepo;
            _syncQueue = syncQueue;
            _lessonItemRepo = lessonItemRepo;
            _lessonItemApi = lessonItemApi;
            _lessonSync = lessonSync;
            _lessonItemSync = lessonItemSync;
    }
        public async Task UploadUpsertAsync(LearningItem item, CancellationToken ct = default)
        {
            await UpsertAsync(item, ct);
            await _itemSync.EnqueueOrUpsertAsync(item.LearningItemUid, item.ToDto(), ct);
        }
        /// <summary>
        /// Loads the stored item, sets both its book uid and its archived flag, then saves and
        /// syncs it the same way UploadUpsertAsync does. Passing a different lbUid therefore also
        /// moves the item to that book.
        /// </summary>
        public async Task SetArchivedAsync(string lbUid, string learningItemUid, bool isArchived, CancellationToken ct = default)
        {
            var item = await _localRepo.GetByUidAsync(learningItemUid, ct);
            item.LBUid = lbUid;
            item.IsArchived = isArchived;

            await UpsertAsync(item, ct);
            await _itemSync.EnqueueOrUpsertAsync(item.LearningItemUid, item.ToDto(), ct);
        }
        /// <summary>
        /// Returns the local, translated list without waiting for the remote sync started on the
        /// thread pool, whose scope key combines the session user id with the book uid. Only this
        /// overload drops items whose SourceEntity is null; the overload without onRemoteUpdated
        /// returns them too.
        /// </summary>
        public async Task<List<LearningItem>> GetListByUserBookAsync(string lbUid, string langNative, Action? onRemoteUpdated = null, CancellationToken ct = default)
        {
            var items = await GetListByUserBookAsync(lbUid, langNative, ct);

            var scopeKey = SyncScopeHelper.Compose2(UserSession.Instance.UserId, lbUid);

            _ = Task.Run(async () =>
            {
                await _itemSync.SyncFromRemoteAndNotifyAsync(
                    scopeKey,
                    onRemoteUpdated: onRemoteUpdated,
                    ct: ct);
            }, ct);


            return items.Where(x => x.SourceEntity != null).ToList();
        }
        public async Task UpsertAsync(LearningItem learningItem, CancellationToken ct = default)
        {
            await _localRepo.UpsertAsync(learningItem, ct);
        }
        public async Task<Dictionary<string, bool>> GetFavoriteStatusAcrossBooksAsync(string userId, string langTarget, string sourceTable, List<string> sourceIds, CancellationToken ct = default)
        {
            return await _localRepo.GetFavoriteStatusAcrossBooksAsync(userId, langTarget, sourceTable, sourceIds, ct);
        }
        public async Task<HashSet<string>> GetActiveBookIdsForItemAsync(string userId, string langTarget, string sourceTable, string sourceId, CancellationToken ct = default)
        {
            return await _localRepo.GetActiveBookIdsForItemAsync(userId, langTarget, sourceTable, sourceId, ct);
        }
        public async Task<List<string>> GetBookIdsForItemAsync(string userId, string langTarget, string sourceTable, string sourceId, CancellationToken ct = default)
        {
            return await _localRepo.GetBookIdsForItemAsync(userId, langTarget, sourceTable, sourceId, ct);
        }
        public async Task<List<LearningItem>> GetListBySourceIdsAsync(List<string> sourceIds, string langNative, CancellationToken ct = default)
        {
            var items = await _localRepo.GetListBySourceIdsAsync(sourceIds, ct);
            return await FillNative(items, langNative, ct);
        }
        public async Task<List<LearningItem>> GetListByUidsAsync(List<string> learningItemUids, string langNative, CancellationToken ct = default)
        {
            var items = await _localRepo.GetListByUidsAsync(learningItemUids, ct);
            return await FillNative(items, langNative, ct);
        }
        /// <summary>
        /// Passes false as the repository's second argument, where
        /// EnsureLearningBookDependenciesAsync passes true.
        /// </summary>
        public async Task<List<LearningItem>> GetListByUserBookAsync(string lbUid, string langNative, CancellationToken ct = default)
        {
            var items = await _localRepo.GetListByUserBookAsync(lbUid, false, ct);
            return await FillNative(items, langNative, ct);
        }
        /// <summary>
        /// Attaches source entities to the given list in place through the repository, then fills
        /// native text on that same list.
        /// </summary>
        public async Task<List<LearningItem>> AttachSourceEntities(List<LearningItem> items, string langNative, CancellationToken ct = default)
        {
            await _localRepo.AttachSourceEntities(items, ct);
            return await FillNative(items, langNative, ct);
        }
        /// <summary>
        /// One batched translation lookup covers every item's SourceId, including items from other
        /// source tables. Each item whose SourceTable is "LessonItem" and whose SourceEntity is a
        /// LessonItem then gets its translation and a native voice. The voices are fetched by
        /// separate awaited calls, one item after another.
        /// </summary>
        private async Task<List<LearningItem>> FillNative(List<LearningItem> items, string langNative, CancellationToken ct = default)
        {
            // 翻譯欄位往往不存在於例句本身，需要由外部服務提供。
            var sourceIds = items.Select(i => i.SourceId.ToString()).ToList();
            Dictionary<string, string> dict = await _transService.GetTranslationsAsync(
                 transLang: langNative,
                 table: "LessonItem",
                 field: "Target",
                 uids: sourceIds,
                 ct);

            foreach (var item in items)
            {
                if (item.SourceTable == "LessonItem")
                {
                    if (item.SourceEntity is LessonItem li)
                    {
                        translate(li, dict);
                        li.NativeVoice = await _transService.GetNativeVoiceAsync(langNative, "LessonItem", "Native", li.LessonItemUid, ct);
                    }

                }
            }
            return items;
        }
        /// <summary>
        /// Looks up the entity's own LessonItemUid, so a translation lands only when that uid
        /// equals one of the SourceIds that were sent. With no match, the existing Native text
        /// stays as it was.
        /// </summary>
        private void translate(LessonItem item, Dictionary<string, string> dict)
        {
            if (dict.TryGetValue(item.LessonItemUid.ToString(), out var translation))
            {
                item.Native = translation;
            }
        }
        public async Task<List<LearningItem>> GetByLearningBookAsync(string learningBookUid, CancellationToken ct = default)
        {
            return await _localRepo.GetByLearningBookAsync(learningBookUid, ct);
        }
        public async Task<List<string>> GetLessonUidsByLearningBookAsync(string learningBookUid, CancellationToken ct = default)
        {
            return await _localRepo.GetLessonUidsByLearningBookAsync(learningBookUid, ct);
        }
        /// <summary>
        /// 下載學習書時，同步確保需要的資料都有存到本地。
        /// </summary>
        public async Task EnsureLearningBookDependenciesAsync(string bookUid, CancellationToken ct)
        {
            //只下載book要用到的LessonItem，再依LessonItem載入Lesson
            var userId = UserSession.Instance.UserId;

            var items = await _localRepo.GetListByUserBookAsync(bookUid, true, ct);           
            // Example: SourceIds "a", "a" and " " from LessonItem rows reduce to ["a"]. Blank ids
            // are dropped, and duplicates collapse under ordinal comparison.
            var lessonItemUids = items.Where(x => x.SourceTable == "LessonItem").Select(x => x.SourceId).Where(x => !string.IsNullOrWhiteSpace(x)).Distinct(StringComparer.Ordinal).ToList();
            if (lessonItemUids.Count == 0) return;
            // Only the lesson item uids that the local store reports as missing are carried
            // forward to the API lookup.
            var missLessonItemUids = await _lessonItemRepo.GetMissingLessonItemUidsAsync(lessonItemUids, ct);
            // 全都有了 → 不需要下載 LessonItem
            if (missLessonItemUids.Count == 0)
                return;
            // The API client maps the missing lesson item uids to the lessons that hold them; if
            // none resolve, nothing is downloaded.
            var lessonUids = await _lessonItemApi.ResolveLessonUidsAsync(missLessonItemUids, ct);
            if (lessonUids.Count == 0)
                return;
            // Lessons are handled one at a time, each synced before its items, with the scope key
            // written as userId, then "|", then the lesson uid.
            foreach (var lessonUid in lessonUids)
            {
                await _lessonSync.SyncFromRemoteAsync(userId + "|" + lessonUid, ct);
                await _lessonItemSync.SyncFromRemoteAsync(userId + "|" +lessonUid, ct);
            }
        }
    }
}
