/*
 * Local-first service for lesson items: it reads and writes lesson items through a local
 * repository and a view writer, then hands each change to a sync service that enqueues it or
 * pushes it to the remote side. Reads load local items and fill their native-language fields from
 * translation records. Translations that are missing are produced with a batch translator created
 * once in the constructor, stored locally, and then applied. One read overload returns local data
 * at once and pulls remote changes in the background, calling back on the main thread only when
 * something arrived. Writes change local storage first and then enqueue the matching sync call.
 */
using Zalrator.Contracts.Extensions;

using Zalrator.Contracts.Shared;
using Zalrator.Application.Extensions;
using Zalrator.Application.Services;

using Zalrator.Domain.Entities;

using RenraVel.Models;
using RenraVel.Services.Sync;
using RenraVel.Services.Translators;
using Zalrator.Domain.Interfaces;
using RenraVel.Helpers;

namespace RenraVel.Services.LocalServices
{
    public class LessonItemLocalService : ILessonItemLocalService
    {
        private readonly ILessonItemRepository _localRepo;
        private readonly IUserItemViewWriter _localWriter;
        private readonly ILessonItemSyncService _itemSync;
        private readonly ILessonItemOverridesSyncService _overrideSync;
        private readonly ITranslationSyncService _transSync;
        private readonly ILessonSyncService _lessonSync;
        private readonly IUserNoteSyncService _noteSync;
        private readonly ITranslationService _transService;
        private readonly IWordService _wordService;
        private readonly IServiceScopeFactory _scopeFactory;
        private readonly ITranslatorProvider _translator;
        /// <summary>
        /// _provider and _model are fixed in the constructor, used to build _translator, and
        /// stamped as Vendor and Model on translations created in GetListByLessonAsync;
        /// RenewLessonWordAsync stamps AppSettings values instead.
        /// </summary>
        private string _provider;
        private string _model;

        public LessonItemLocalService
        (
            ILessonItemRepository localRepo,
            IUserItemViewWriter localWriter,
            ILessonItemSyncService itemSync,
            ILessonItemOverridesSyncService overrideSync,
            ITranslationSyncService transSync,
            ILessonSyncService lessonSync,
            IUserNoteSyncService noteSync,
            ISyncStateRepository<LessonItem> syncRepo,
            ITranslationService transRepo,
            IWordService wordService,

            IServiceScopeFactory scopeFactory,
            ITranslatorProviderFactory factory
        )
        {
            _localRepo = localRepo;
            _itemSync = itemSync;
            _localWriter = localWriter;
            _overrideSync = overrideSync;
            _transSync = transSync;
            _lessonSync = lessonSync;
            _noteSync = noteSync;
            _transService = transRepo;
            _wordService = wordService;
            _scopeFactory = scopeFactory;
            _provider = "Azure";
            _model = "";
            // The translator is created once per instance, so every batch translation made through
            // this service uses the same provider and model.
            _translator = factory.Create(_provider, _model);
        }

        /// <summary>
        /// Upserts the word, points the item's source at the Word row, stores the word's
        /// NativeMeaning as the item's Target and TargetChunks translations, enqueues the word
        /// renewal, and finally uploads those translations with the lesson.
        /// </summary>
        public async Task RenewLessonWordAsync(Word word, string itemUid, CancellationToken ct = default)
        {

            await _wordService.UpsertAsync(word);


            // The repository returns the item's lesson uid, which tags every translation below and
            // keys the lesson upload at the end.
            var lessonUid = await _localRepo.UpdateSourceAsync(
                itemUid: itemUid,
                sourceTable: "Word",
                sourceID: word.WordId);

            // Both records carry the same NativeMeaning text, one per field. translate() maps
            // Target to Native and TargetChunks to NativeChunks, so both fields show the word's
            // meaning.
            var trans = new List<Translation>();
            trans.Add(_transService.CreateTranslation(
                sourceLang: word.LangTarget,
                transLang: word.LangNative,
                lessonUid: lessonUid,
                table: "LessonItem",
                field: "Target",
                uid: itemUid,
                text: word.NativeMeaning,
                nativeVoice: "",
                provider: AppSettings.TranslatorProvider,
                model: AppSettings.AIModel,
                userId: UserSession.Instance.UserId
            ));

            trans.Add(_transService.CreateTranslation(
               sourceLang: word.LangTarget,
               transLang: word.LangNative,
               lessonUid: lessonUid,
               table: "LessonItem",
               field: "TargetChunks",
               uid: itemUid,
               text: word.NativeMeaning,
               nativeVoice: "",
               provider: AppSettings.TranslatorProvider,
               model: AppSettings.AIModel,
               userId: UserSession.Instance.UserId
           ));

            // These writes go straight to local storage, keyed by table, field and item uid. The
            // records built above are kept in the list for UploadTranslations.
            await _transService.AddOrUpdateAsync
            (
                sourceLang: word.LangTarget,
                translang: word.LangNative,
                lessonUid: lessonUid,
                table: "LessonItem",
                field: "Target",
                uid: itemUid,
                text: word.NativeMeaning,
                nativeVoice: ""
            );
            await _transService.AddOrUpdateAsync
            (
                sourceLang: word.LangTarget,
                translang: word.LangNative,
                lessonUid: lessonUid,
                table: "LessonItem",
                field: "TargetChunks",
                uid: itemUid,
                text: word.NativeMeaning,
                nativeVoice: ""
            );

            var wdto = word.ToDto();


           var itemdto = new RenewLessonWordDto() { 
            LessonItemUid = itemUid,
            word= wdto
           };

            // The item sync is enqueued before the translations are uploaded, so the lesson upload
            // follows the word renewal.
            await _itemSync.EnqueueOrRenewLessonWordAsync(itemUid,itemdto, ct);

            await UploadTranslations(lessonUid, trans, ct);
        }

        /// <summary>
        /// AddItemsAsync runs only for a non-empty list. The upload DTO and the lesson enqueue run
        /// in every case, including an empty or null list.
        /// </summary>
        private async Task UploadTranslations(string lessonUid, List<Translation> translations, CancellationToken ct = default)
        {

            if (translations != null && translations.Count > 0)
            {
                await _transService.AddItemsAsync(translations, ct);
            }

            var transDto = LessonItemExtension.ToUploadTransDto(lessonUid, translations);
            await _lessonSync.EnqueueOrUploadAsync(lessonUid, transDto, ct);
        }

        /// <summary>
        /// Deletes locally first, then enqueues the remote delete. The DTO is built from the
        /// in-memory item, which is still usable after the row is gone.
        /// </summary>
        public async Task DeleteLessonItemAsync(LessonItem item, CancellationToken ct = default)
        {
            await DeleteAsync(item);

            await _itemSync.EnqueueOrDeleteLessonItemAsync(item.LessonItemUid, item.ToDto(), ct);
        }

        /// <summary>
        /// Returns the local, translated list without waiting for the remote. The background pull
        /// then reports through onRemoteUpdated.
        /// </summary>
        public async Task<List<LessonItem>> GetListByLessonAsync(
    string userId,
    string lessonUid,
    string langTarget,
    string langNative,
    Action? onRemoteUpdated = null,
    CancellationToken ct = default   // 👈 passed in, not created
)
        {
            // 1️⃣ 先返回本地数据（快）
            var result = await GetListByLessonAsync(userId, lessonUid, langTarget, langNative, ct);

            // Fire-and-forget: the result is returned without awaiting this task. ct is passed
            // both to Task.Run and to each sync call, so cancelling it stops the pull. The scope
            // key uses the session's user id, not the userId argument.
            _ = Task.Run(async () =>
            {
                var scopeKey = SyncScopeHelper.Compose(UserSession.Instance.UserId, lessonUid);
                var totalPulled = 0;
                totalPulled += await _itemSync.SyncFromRemoteAndNotifyAsync(scopeKey, null, ct);
                if (!string.IsNullOrEmpty(langNative))
                {

                    // Overrides and translations are pulled only when a native language is given,
                    // because without one the list carries no native fields.
                    totalPulled += await _overrideSync.SyncFromRemoteAndNotifyAsync(scopeKey, null, ct);
                    totalPulled += await _transSync.SyncFromRemoteAndNotifyAsync(scopeKey, null, ct);
                }
                totalPulled += await _noteSync.SyncFromRemoteAndNotifyAsync(scopeKey, null, ct);

                // Pulled counts are summed across the syncs, for example 0 + 2 + 0 + 1 = 3. The
                // callback runs, on the main thread, only when that sum is above zero and a
                // callback was supplied.
                if (totalPulled > 0 && onRemoteUpdated != null)
                {
                    await MainThread.InvokeOnMainThreadAsync(onRemoteUpdated);
                }
            }, ct);

            return result;
        }
        /// <summary>
        /// This and the following add, update and upsert methods only forward to the local
        /// repository; none of them enqueue any sync call.
        /// </summary>
        public async Task AddAsync(LessonItem item, CancellationToken ct = default)
        {
            await _localRepo.AddAsync(item, ct);
        }
        public async Task AddItemsAsync(IEnumerable<LessonItem> items, CancellationToken ct = default)
        {
            await _localRepo.AddItemsAsync(items, ct);
        }

        public async Task UpdateAsync(LessonItem item, CancellationToken ct = default)
        {
            await _localRepo.UpdateAsync(item, ct);
        }

        public async Task UpsertAsync(LessonItem item, CancellationToken ct = default)
        {
            await _localRepo.UpsertAsync(item, ct);
        }
        public async Task UpsertRangeAsync(IEnumerable<LessonItem> items, CancellationToken ct = default)
        {
            await _localRepo.UpsertRangeAsync(items, ct);
        }

        /// <summary>
        /// 更新 chunks  →  写 Override → Enqueue 同步队列
        /// </summary>
        public async Task UpdateChunksAsync(
          bool isOverride,
          string userId,
          string lessonUid,
          string itemUid,
          string langNative,
          string targetChunks,
          string native,
          string nativeChunks,

          CancellationToken ct = default
        )
        {

            // Writes target chunks, native and native chunks locally in that order. langNative is
            // not passed for target chunks, which matches ValidateOverrides requiring
            // TargetChunks.Lang to be null.
            await _localWriter.SetTargetChunksAsync(
            isOverride,
            userId,
            lessonUid,
            itemUid,
            targetChunks,
            ct);

            await _localWriter.SetNativeAsync(
                 isOverride,
                 userId,
                 lessonUid,
                 itemUid,
                 langNative,
                 native,
                 ct);

            await _localWriter.SetNativeChunksAsync(
                isOverride,
                userId,
                lessonUid,
                itemUid,
                langNative,
                nativeChunks,
                ct);



            // 再 enqueue 到远端同步队列
            var dto = LessonItemExtension.ToDto(( isOverride, userId, lessonUid, itemUid, langNative, targetChunks, native, nativeChunks ));
            // Validation runs after the three local writes. If it throws, the local values are
            // already stored and nothing is enqueued.
            ValidateOverrides(dto);

            await _overrideSync.EnqueueOrSetOverridesAsync(itemUid, dto, ct);
        }
        /// <summary>
        /// Requires a non-blank UserId, ItemUid and Lang. Native and NativeChunks must carry the
        /// same Lang as the outer dto, and TargetChunks must carry none.
        /// </summary>
        private static void ValidateOverrides(OverridesDto dto)
        {
            if (string.IsNullOrWhiteSpace(dto.UserId)) throw new ArgumentException("UserId is required.", nameof(dto));
            if (string.IsNullOrWhiteSpace(dto.ItemUid)) throw new ArgumentException("ItemUid is required.", nameof(dto));

            if (string.IsNullOrWhiteSpace(dto.Lang))
                throw new ArgumentException("Lang (langNative) is required for Native overrides.", nameof(dto));

            // Example: outer Lang "ja" with Native.Lang "ja" and NativeChunks.Lang "en" throws
            // here.
            if (dto.Native.Lang != dto.Lang || dto.NativeChunks.Lang != dto.Lang)
                throw new ArgumentException("Inner Native Lang mismatches outer Lang.");

            if (dto.TargetChunks.Lang != null)
                throw new ArgumentException("TargetChunks.Lang must be null.");
        }

        /// <summary>
        /// Returns the lesson uid the repository reports for the item, which callers can use to
        /// scope translations or uploads.
        /// </summary>
        public async Task<string> UpdateSourceAsync(
            string itemUid,
            string sourceTable,
            string sourceId,
            CancellationToken ct = default)
        {
            return await _localRepo.UpdateSourceAsync(
                itemUid: itemUid,
                sourceTable: sourceTable,
                sourceID: sourceId,
                ct: ct);
        }

        public async Task DeleteAsync(LessonItem item, CancellationToken ct = default)
        {
            await _localRepo.DeleteAsync(item, ct);
        }

        public async Task DeleteByLessonUidAsync(string userId, string lessonUid, CancellationToken ct = default)
        {
            await _localRepo.DeleteByLessonUidAsync(userId, lessonUid, ct);
        }

        /// <summary>
        /// Looks the item up by uid only. No type check is made here, so any item type with that
        /// uid is returned.
        /// </summary>
        public async Task<LessonItem?> GetSentenceByUidAsync(
      string sentenceItemUid,
      CancellationToken ct = default)
        {
            return await _localRepo.GetByUidAsync(sentenceItemUid, ct);
        }

        public async Task<LessonItem?> GetBySurfaceAsync(
        string sentenceItemUid,
        string surface,
        CancellationToken ct = default)
        {
            return await _localRepo.GetBySurfaceAsync(sentenceItemUid, surface, ct);
        }

        /// <summary>
        /// 根据单词列表中的 SentenceItemUid，为每个单词填充对应的完整句子。
        /// 若未找到对应 sentence，则保留 null。
        /// </summary>
        public async Task<List<LessonItem>> GetListForSourceSentenceAsync(
            List<LessonItem> wordItems,
            CancellationToken ct = default)
        {
            // 1️⃣ 提取所有非空 SentenceItemUid
            var sentenceUids = wordItems
                .Where(i => !string.IsNullOrEmpty(i.SentenceItemUid))
                .Select(i => i.SentenceItemUid!)
                .Distinct()
                .ToList();

            // The same list instance is returned in every case, and items are changed in place
            // rather than copied.
            if (!sentenceUids.Any())
                return wordItems; // 无引用句子，直接返回原列表

            // 2️⃣ 查询所有相关句子
            var sentenceItems = await _localRepo.GetByUidsAndTypeAsync(
                sentenceUids,
                LessonItemType.Sentence,
                ct
            );

            // 3️⃣ 转换成字典（SentenceItemUid -> LessonItem）
            var sentenceDict = sentenceItems.ToDictionary(s => s.LessonItemUid, s => s);

            // 4️⃣ 遍历原始列表并填充引用
            foreach (var word in wordItems)
            {
                // A word whose sentence is not among the Sentence-type items found keeps whatever
                // Sentence value it already had.
                if (!string.IsNullOrEmpty(word.SentenceItemUid) &&
                    sentenceDict.TryGetValue(word.SentenceItemUid, out var sentence))
                {
                    word.Sentence = sentence; // 绑定引用
                }
            }

            return wordItems;
        }

        /// <summary>
        /// Unlike GetListByLessonAsync, this runs no remote sync and no machine translation. Items
        /// without stored translations keep their fields unchanged.
        /// </summary>
        public async Task<List<LessonItem>> GetListWithSourcesAsync(
               List<string> itemUids,
               string langTarget,
               string langNative,
               CancellationToken ct = default)
        {
            // 1️⃣ 获取目标 LessonItems
            IReadOnlyList<LessonItem> items = await _localRepo.GetListWithSourcesAsync(itemUids, ct);


            var ids = items.Select(i => i.LessonItemUid.ToString()).ToList();

            // Each dictionary maps an item uid to that item's translation for one field in
            // langNative.
            var dict = await _transService.GetTranslationDictAsync(langNative, "LessonItem", "Target", ids, ct);
            var dict2 = await _transService.GetTranslationDictAsync(langNative, "LessonItem", "TargetChunks", ids, ct);


            foreach (var item in items) { translate(item, dict, dict2); }
            return items.ToList();

        }


        public async Task<List<LessonItem>> GetListByLessonAsync(string userId, string lessonUid, string langTarget, string langNative, CancellationToken ct = default)
        {
            IReadOnlyList<LessonItem> items = await _localRepo.GetListByLessonAsync(lessonUid, ct);

            // With no native language, the raw local items are returned and no translation lookup
            // or sync is done.
            if (string.IsNullOrWhiteSpace(langNative))
            {
                return items.ToList();
            }

            // Remote translations are pulled before the lookups, so records that already exist
            // remotely count as present and are not translated again.
            await _transSync.SyncFromRemoteAndNotifyAsync(userId + "|" + lessonUid, null, ct);
            // 1️⃣ 拿回所有相关 UID
            var ids = items.Select(i => i.LessonItemUid.ToString()).ToList();

            // 2️⃣ 加载翻译字典
            var dict = await _transService.GetTranslationDictAsync(langNative, "LessonItem", "Target", ids, ct);
            var dict2 = await _transService.GetTranslationDictAsync(langNative, "LessonItem", "TargetChunks", ids, ct);


            // A cheap count check decides whether to look for gaps. Example: 5 items, 5 Target
            // entries and 3 TargetChunks entries enter the block. Items with empty TargetChunks
            // are left out of missingChunks, yet they keep dict2 short, so this block is entered
            // again on each call.
            if (dict.Count < items.Count || dict2.Count < items.Count)
            {

                var missingTarget = items.Where(i => !dict.ContainsKey(i.LessonItemUid.ToString())).ToList();
                var missingChunks = items.Where(i => !dict2.ContainsKey(i.LessonItemUid.ToString())
            && !string.IsNullOrEmpty(i.TargetChunks)).ToList();

                var translist = new List<Translation>();

                if (missingTarget.Any())
                {
                    var strings = missingTarget.Select(x => x.Target).ToList();
                    // Results are read by position, tc[i] for missingTarget[i], so this relies on
                    // the batch returning one string per input, in the same order.
                    var tc = await _translator.TranslateBatchAsync(lessonUid, strings, langNative, langTarget, false, false, ct);

                    for (int i = 0; i < missingTarget.Count; i++)
                    {
                        var lItem = missingTarget[i];
                        var native = tc[i];

                        // 创建翻译记录
                        var trans = new Translation
                        {
                            LessonUid = lItem.LessonUid,
                            TransLang = langNative,
                            SourceLang = langTarget,
                            SourceTable = "LessonItem",
                            SourceField = "Target",
                            SourceUid = lItem.LessonItemUid,
                            TranslationText = native,
                            NativeVoice = RenraVel.Helpers.VoiceHelper.GetNativeVoice(lItem.Speaker, langTarget, langNative),
                            Vendor = _provider,
                            Model = _model,
                            CreatedBy = userId,
                            UpdatedBy = userId
                        };

                        translist.Add(trans);


                    }
                }
                if (missingChunks.Any())
                {
                    var strings = missingChunks.Select(x => x.TargetChunks).ToList();
                    var tc = await _translator.TranslateBatchAsync(lessonUid, strings, langNative, langTarget, false, false, ct);

                    for (int i = 0; i < missingChunks.Count; i++)
                    {
                        var lItem = missingChunks[i];
                        var native = tc[i];

                        // 创建翻译记录
                        var trans = new Translation
                        {
                            LessonUid = lItem.LessonUid,
                            TransLang = langNative,
                            SourceLang = langTarget,
                            SourceTable = "LessonItem",
                            SourceField = "TargetChunks",
                            SourceUid = lItem.LessonItemUid,
                            TranslationText = native,
                            NativeVoice = RenraVel.Helpers.VoiceHelper.GetNativeVoice(lItem.Speaker, langTarget, langNative),
                            Vendor = _provider,
                            Model = _model,
                            CreatedBy = userId,
                            UpdatedBy = userId
                        };

                        translist.Add(trans);


                    }
                }
                // After storing the new records, both dictionaries are reloaded so the fresh
                // translations are applied below.
                if (translist.Any())
                {
                    await _transService.AddItemsAsync(translist, ct);
                    dict = await _transService.GetTranslationDictAsync(langNative, "LessonItem", "Target", ids, ct);
                    dict2 = await _transService.GetTranslationDictAsync(langNative, "LessonItem", "TargetChunks", ids, ct);
                }
            }



            foreach (var item in items) { translate(item, dict, dict2); }
            return items.ToList();
        }

        /// <summary>
        /// Target translations fill Native and NativeVoice. A TargetChunks translation always fills
        /// NativeChunks, and also fills Native when Native is still empty. Example: no Target
        /// record and an empty Native gives Native and NativeChunks the same chunks text.
        /// </summary>
        private void translate(LessonItem item, Dictionary<string, Translation> dict, Dictionary<string, Translation> dict2)
        {
            if (dict.TryGetValue(item.LessonItemUid.ToString(), out var trans))
            {
                item.Native = trans.TranslationText;
                item.NativeVoice = trans.NativeVoice;
            }
            if (dict2.TryGetValue(item.LessonItemUid.ToString(), out var trans2))
            {
                if (string.IsNullOrEmpty(item.Native))
                {
                    item.Native = trans2.TranslationText;
                    item.NativeVoice = trans2.NativeVoice;
                }
                item.NativeChunks = trans2.TranslationText;
                // Whenever a chunks record exists, the item's final NativeVoice comes from it,
                // overriding the voice taken from the Target record.
                item.NativeVoice = trans2.NativeVoice;
            }
        }

        /// <summary>
        /// The repository result is copied into a List for callers.
        /// </summary>
        public async Task<List<string>> GetUidsByLessonUids(List<string> lessonUids, CancellationToken ct = default)
        {
            var results = await this._localRepo.GetUidsByLessons(lessonUids, ct);
            return results.ToList();
        }

        /// <summary>
        /// Returns each item's uid, its optional join uid and its type as tuples, copied into a
        /// List.
        /// </summary>
        public async Task<List<(string itemUid, string? joinUid, LessonItemType lessonItemType)>> GetListByUidsAsync(IEnumerable<string> itemUids, CancellationToken ct = default)
        {
            var results = await this._localRepo.GetListByUidsAsync(itemUids, ct);
            return results.ToList();

        }
    }
}
