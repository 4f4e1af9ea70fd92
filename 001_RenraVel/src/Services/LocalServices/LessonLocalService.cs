/*
 * Serves lesson data from the local store and pushes changes outward through the sync services, so
 * reads return local rows at once and writes land locally before they are queued or uploaded. Read
 * methods load lessons from the local repository and overlay a native-language title from stored
 * translations. The wrapper-returning reads also add like state from the remote API. Write methods
 * store the lesson, its items, translations, words and user links locally, then hand a combined
 * import DTO to the lesson sync service. Titles with no stored translation are filled in through
 * the translator built in the constructor and saved as translation rows.
 */
using Zalrator.Contracts.Shared;
using Zalrator.Application.Extensions;
using Zalrator.Contracts.Extensions;
using Zalrator.Data.Extensions;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using RenraVel.Helpers;
using RenraVel.Models;
using RenraVel.Services.Remote;
using RenraVel.Services.Sync;
using RenraVel.Services.Translators;
using RenraVel.ViewModels;
using Microsoft.Maui.ApplicationModel;  // MainThread
using System;
using System.Collections.Generic;
using System.Linq;

namespace RenraVel.Services.LocalServices
{
    /// <summary>
    /// Holds no lesson data of its own: every read and write goes through the injected repositories
    /// and services, and the only other state is the user id, provider and model strings captured
    /// in the constructor.
    /// </summary>
    public class LessonLocalService : ILessonLocalService
    {
        private readonly ILessonRepository _localRepo;
        private readonly ILessonApiClient _remoteApi;
        private readonly ILessonSyncService _lessonSync;

        private readonly ILessonItemLocalService _itemService;
        private readonly ITranslationSyncService _transSync;
        private readonly IUserNoteSyncService _noteSync;

        private readonly IUserLessonLinkLocalService _userLessonLinkService;
        private readonly IUserLessonLinkRepository _userLessonLinkRepo;
        private readonly IUserLessonLinkSyncService _linkSync;

        private readonly ITranslationService _transService;

        private readonly IWordService _wordService;
        private readonly IWordFormService _wordFormService;

        private readonly ITranslatorProvider _translator;

        private string _currentUserId;
        /// <summary>
        /// Copied into Vendor on the title translations created in GetMyCourseListAsync;
        /// BatchTranslate sets neither Vendor nor Model.
        /// </summary>
        private string _provider;
        private string _model;

        public LessonLocalService(
            ILessonRepository localRepo,
            ILessonApiClient remoteApi,
            ILessonSyncService lessonSync,

            ILessonItemLocalService itemLocal,
            ITranslationSyncService transSync,
            IUserNoteSyncService noteSync,

            IUserLessonLinkLocalService userLessonLinkService,
            IUserLessonLinkRepository userLessonLinkRepo,
            IUserLessonLinkSyncService linkSync,

            ITranslationService transService,

            IWordService wordService,
            IWordFormService wordFormService,

            ITranslatorProviderFactory factory)
        {
            _localRepo = localRepo;
            _remoteApi = remoteApi;
            _lessonSync = lessonSync;

            _itemService = itemLocal;
            _transSync = transSync;
            _noteSync = noteSync;

            _userLessonLinkService = userLessonLinkService;
            _userLessonLinkRepo = userLessonLinkRepo;
            _linkSync = linkSync;

            _transService = transService;

            _wordService = wordService;
            _wordFormService = wordFormService;

            // Captured once at construction, and the null-conditional read leaves it null rather
            // than throwing when no session exists.
            _currentUserId = UserSession.Instance?.UserId;
            _provider = "Azure";  //緩存的代理標識，後續用於寫翻譯
            _model = "";          //緩存的模型名稱，後續用於寫翻譯

            // Built once per service instance from the same provider name held in _provider.
            _translator = factory.Create("Azure");
        }

        #region lesson

        public async Task<List<Lesson>> GetListByCourseUidAsync(string courseUid, CancellationToken ct = default)
        {
            return await _localRepo.GetListByCourseUidAsync(courseUid);
        }

        /// <summary>
        /// For each lesson in the course, translates the title, every item's Target text and every
        /// item's chunked Target text into langNative. All rows for one lesson are stored with a
        /// single AddItemsAsync call.
        /// </summary>
        public async Task BatchTranslate(string courseUid, string langTarget, string langNative, CancellationToken ct = default)
        {
            // Every translation row written here is stamped with this fixed id in CreatedBy and
            // UpdatedBy instead of the signed-in user.
            string userId = "Eckolingo";
            List<Lesson> lessons = await _localRepo.GetListByCourseUidAsync(courseUid);

            foreach (var lesson in lessons)
            {
                List<string> targets = new();
                List<string> targetChunks = new();

                List<Translation> translist = new();

                // Items are loaded once per lesson, and their order is the position used below to
                // pair translated text back to an item.
                List<LessonItem> items = await _itemService.GetListByLessonAsync("", lesson.LessonUid, langTarget, "", ct);

                foreach (var item in items)
                {
                    targets.Add(item.Target);
                    // Chunk data is turned into one string per item so it can go through the same
                    // batch call as plain text. Each translated string is passed through
                    // ToChunkSlash before it is saved.
                    targetChunks.Add(item.TargetChunks.ToChunkTemp());
                }

                string uid = lesson.LessonUid;
                string transledTitle = await _translator.TranslateAsync(lesson.LessonUid, lesson.LessonTitle, langNative, langTarget, false, false, ct);
                Translation title = new Translation()
                {
                    LessonUid = uid,
                    TransLang = langNative,
                    SourceLang = langTarget,
                    SourceTable = "Lesson",
                    SourceField = "LessonTitle",
                    SourceUid = uid,
                    TranslationText = transledTitle,
                    CreatedBy = userId,
                    UpdatedBy = userId
                };
                // The title row is keyed to the lesson itself, with SourceTable Lesson and
                // SourceUid set to the lesson uid. Item rows below use the item uid as SourceUid
                // and keep the lesson uid in LessonUid.
                translist.Add(title);

                var tranTargets = await _translator.TranslateBatchAsync(uid, targets, langNative, langTarget, false, false, ct);
                var tranTargetChunks = await _translator.TranslateBatchAsync(uid, targetChunks, langNative, langTarget, false, false, ct);

                {
                    int idx = 0;

                    // Results are matched to items by position only: the n-th translated string
                    // belongs to items[n]. The batch is therefore expected to return one string
                    // per input, in input order. Example: items A, B, C with targets t0, t1, t2
                    // give results r0, r1, r2 and rows A→r0, B→r1, C→r2.
                    foreach (var tran in tranTargets)
                    {
                        var itemUid = items[idx].LessonItemUid;
                        // Each pass builds a fresh Translation and adds it to the list, so reusing
                        // the title variable does not alter the title row already added.
                        // NativeVoice is picked from the item's speaker and the language pair.
                        title = new Translation()
                        {
                            LessonUid = lesson.LessonUid,
                            TransLang = langNative,
                            SourceLang = langTarget,
                            SourceTable = "LessonItem",
                            SourceField = "Target",
                            SourceUid = itemUid,
                            TranslationText = tran,
                            NativeVoice = VoiceHelper.GetNativeVoice(items[idx].Speaker, langTarget, langNative),
                            CreatedBy = userId,
                            UpdatedBy = userId
                        };
                        translist.Add(title);

                        idx++;
                    }

                    // Reset so the chunk results pair with items from the first item again, the
                    // same way as the Target pass.
                    idx = 0;

                    foreach (var tran in tranTargetChunks)
                    {
                        string transText = tran.ToChunkSlash();

                        var itemUid = items[idx].LessonItemUid;
                        title = new Translation()
                        {
                            LessonUid = uid,
                            TransLang = langNative,
                            SourceLang = langTarget,
                            SourceTable = "LessonItem",
                            SourceField = "TargetChunks",
                            SourceUid = itemUid,
                            TranslationText = transText,
                            NativeVoice = VoiceHelper.GetNativeVoice(items[idx].Speaker, langTarget, langNative),
                            CreatedBy = userId,
                            UpdatedBy = userId
                        };
                        translist.Add(title);

                        idx++;
                    }
                }

                // Saved once per lesson, so if a later lesson fails, the translations of earlier
                // lessons are already stored.
                await _transService.AddItemsAsync(translist);
            }

            return;
        }

        /// <summary>
        /// 把新的課程內容 (Lesson + Items + Translations)
        /// 同時寫入本地 (Local) 與遠端 (API)。
        /// 
        /// 步驟：
        /// 1. 先把 Lesson 寫進本地 Lesson 表
        /// 2. 把 Items / Translations 存進本地
        /// 3. 呼叫 API 上傳 Lesson + Items + Translations
        /// </summary>
        public async Task AddLessonSentencesAsync(Lesson lesson, List<LessonItem> items, List<Translation> translations, UserLessonLink link, CancellationToken ct = default)
        {
            // An exception from any local write or from the sync hand-off is logged by message and
            // not rethrown, so the caller sees the call finish. Writes that completed before the
            // failure stay in place.
            try
            {
                // --------- 1. 更新 Lesson 修改時間 ----------
                lesson.UpdatedAt = DateTime.UtcNow;
                // Read without the null check used in the constructor, so a missing session throws
                // here and ends in the catch below before anything is saved.
                lesson.UpdatedBy = UserSession.Instance.UserId;

                // Upsert 這堂課，等於準備 Lesson 本體。
                await _localRepo.UpsertAsync(lesson, ct);

                // --------- 2. 把 Items、翻譯存到本機（給離線課用）---------
                // EnqueueOrUploadAsync內處理了，但會到sync那邊切出原本Items再重新整合，使用兩次記憶體，這邊緩存下來是想一次就好
                if (items != null && items.Count > 0)
                {
                    await _itemService.AddItemsAsync(items, ct);
                }

                if (translations != null && translations.Count > 0)
                {
                    await _transService.AddItemsAsync(translations, ct);
                }

                // A null link skips the local link row, and the same null is passed into the DTO
                // built below.
                if (link != null)
                {
                    await _userLessonLinkRepo.AddAsync(link, ct);
                }

                // --------- 3. 呼叫 API：把 Lesson + Items + Translations 上傳到雲端 ---------
                // 把原本的 lessonItems + translations 包成上傳用的 DTO。
                var dto = LessonItemExtension.ToImportDto(lesson, items, translations, link);

                // Runs only after all local writes, so the lesson is already stored locally
                // whether the sync service sends the DTO now or queues it under the lesson uid.
                await _lessonSync.EnqueueOrUploadAsync(lesson.LessonUid, dto, ct);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex.Message);
            }
        }

        /// <summary>
        /// Writes newly derived words, word forms, items and translations for an existing lesson,
        /// in that order. The DTO is built from the same lists before any write. Items are upserted
        /// here rather than added as in AddLessonSentencesAsync. When sync is false, only the local
        /// writes happen and nothing is queued.
        /// </summary>
        public async Task AddLessonWordsAsync(bool sync, string lessonUid, List<LessonItem> items, List<Translation> translations, List<Word> newWords, List<WordForm> newWordForms, CancellationToken ct = default)
        {
            // --------- 1. 用衍生來的新items,翻譯 ----------
            var dto = LessonItemExtension.ToImportDto(lessonUid, items, translations, newWords, newWordForms);

            // --------- 2. 把 Items、翻譯存到本機（給離線課用）---------

            // ★ 關鍵：有新 Words 才寫入
            if (newWords?.Count > 0) { await _wordService.UpsertRangeAsync(newWords, ct); }
            // The ?.Count > 0 tests treat null and empty lists alike and skip that write.
            if (newWordForms?.Count > 0) { await _wordFormService.AddWordFormsAsync(newWordForms, ct); }

            if (items?.Count > 0) { await _itemService.UpsertRangeAsync(items, ct); }
            if (translations?.Count > 0) { await _transService.AddItemsAsync(translations, ct); }

            // 沒有網路時，其實存下來就夠了、等待連線就同步資料上去了
            if (!sync) return;

            // --------- 3. 呼叫 API：把 Lesson + Items + Translations 上傳到雲端 ---------
            // 把原本的 lessonItems + translations 包成上傳用的 DTO。
            await _lessonSync.EnqueueOrUploadAsync(lessonUid, dto, ct);
        }
        #endregion

        /// <summary>
        /// Builds a link with a fresh GUID and saves it locally first. The same DTO then goes to
        /// the link sync, so the local row and the uploaded link share that uid.
        /// </summary>
        public async Task AddToMyLibraryAsync(string userId, string lessonUid, CancellationToken ct = default)
        {
            string uid = Guid.NewGuid().ToString();
            var dto = new UserLessonLinkDto(uid, userId, lessonUid, IsDelete: false);
            await _userLessonLinkService.UpsertAsync(dto.ToClass(), ct);
            await _linkSync.EnqueueOrUploadLinkAsync(dto, ct);
        }

        public async Task RemoveLessonLinkAsync(string userId, string lessonUid, CancellationToken ct = default)
        {
            // The unlink DTO gets a new uid as well, so the deletion is carried by IsDelete
            // together with the user and lesson pair, not by the original link's uid.
            string uid = Guid.NewGuid().ToString();
            var dto = new UserLessonLinkDto(uid, userId, lessonUid, IsDelete: true);
            // The local link is removed by its user and lesson pair before the unlink is handed to
            // the sync service.
            await _userLessonLinkService.RemoveAsync(userId, lessonUid, ct);
            await _linkSync.EnqueueOrUploadUnlinkAsync(dto, ct);
        }

        /// <summary>
        /// Returns the local list at once and starts a background task that pulls remote lesson
        /// changes, plus translations and notes when a course is given. Only the lesson sync's
        /// change count decides whether onRemoteUpdated runs, and it is invoked on the main thread.
        /// Example: lesson sync reports 2 → callback runs; it reports 0 while translations changed
        /// → no callback. The task is not awaited, so the caller never waits for it.
        /// </summary>
        public async Task<List<LessonWrapper>> GetListAsync(
            string userId, LessonScope scope, 
            string level, string courseUid, string keyword,
            string langTarget, string langNative, 
            Action? onRemoteUpdated = null, // 有變化才呼叫 (通知 UI 重整)
            CancellationToken ct = default)
        {
            var list = await GetListAsync(userId, scope, level, courseUid, keyword, langTarget, langNative, ct);

            // 只用來判斷是否「遠端有新資料」，不影響首屏回應
            _ = Task.Run(async () =>
            {
                // The scope key is built from the session's user id and courseUid, not from the
                // userId parameter.
                string scopeKey = Helpers.SyncScopeHelper.Compose(UserSession.Instance.UserId, courseUid);

                // 同步 Lesson
                var changed = await _lessonSync.SyncFromRemoteAndNotifyAsync(scopeKey, null, ct);

                if (!string.IsNullOrEmpty(courseUid))
                {
                    // 如果有選課程 → 同步 Translation 和 Note
                    await _transSync.SyncFromRemoteAndNotifyAsync(scopeKey, null, ct);
                    await _noteSync.SyncFromRemoteAndNotifyAsync(scopeKey, null, ct);
                }

                // 如果有變更才通知 UI
                if (changed > 0 && onRemoteUpdated != null)
                {
                    await MainThread.InvokeOnMainThreadAsync(onRemoteUpdated);
                }
            }, ct);

            // 首屏仍然立刻回 local 結果
            return list;
        }

        public async Task AddAsync(Lesson lesson, CancellationToken ct)
        {
            await _localRepo.AddAsync(lesson, ct);
        }

        public async Task UpdateAsync(Lesson lesson, CancellationToken ct)
        {
            await _localRepo.UpdateAsync(lesson, ct);
        }

        /// <summary>
        /// Changes only Visibility and UpdatedAt in the stored lesson. It then queues a DTO that
        /// carries the lesson with no items, translations or link.
        /// </summary>
        public async Task UpdateVisibilityAsync(string LessonUid, VisibilityLevel newValue, CancellationToken ct = default)
        {
            var lesson = await _localRepo.GetByUidAsync(LessonUid);
            lesson.Visibility = newValue;
            lesson.UpdatedAt = DateTime.UtcNow;

            await _localRepo.UpdateAsync(lesson, ct);

            var dto = LessonItemExtension.ToImportDto(lesson, null, null, null);
            await _lessonSync.EnqueueOrUploadAsync(lesson.LessonUid, dto, ct);
        }

        /// <summary>
        /// Deletes the lesson row first, then its items locally, then asks the sync service to
        /// delete it remotely or queue the deletion. Translations and user links are not touched
        /// here.
        /// </summary>
        public async Task DeleteAsync(string userId, string lessonUid, CancellationToken ct = default)
        {
            await _localRepo.DeleteAsync(userId, lessonUid, ct);
            await _itemService.DeleteByLessonUidAsync(userId, lessonUid, ct);
            await _lessonSync.EnqueueOrDeleteAsync(lessonUid, ct);
        }

        // 取得單一 LessonWrapper（含本地 + 有網的話，再問 API 說我按過讚沒）
        public async Task<LessonWrapper?> GetByUidAsync(string lessonUid, string langNative, CancellationToken ct = default)
        {
            // 1. 先去本機 SQLite 找這一堂課
            var lesson = await _localRepo.GetByUidAsync(lessonUid, ct);
            // A lesson missing locally returns null before any translation or remote lookup.
            if (lesson == null) return null;

            // With no stored translation, NativeTitle becomes an empty string rather than null.
            var native = await _transService.GetTranslationAsync(langNative, "Lesson", "LessonTitle", lessonUid);
            lesson.NativeTitle = native ?? "";

            // 2. 再問 API 按讚狀態：
            var status = await _remoteApi.GetLikeStatusAsync(lessonUid, ct);
            // Like state is always fetched from the remote API, while the lesson and its title
            // come from the local store.
            return new LessonWrapper(lesson, status.IsLikedByCurrentUser, status.LikeCount);
        }

        /// <summary>
        /// Does the same local lookup and title overlay as GetByUidAsync, without the remote like
        /// query.
        /// </summary>
        public async Task<Lesson?> GetLessonByUidAsync(string lessonUid, string langNative, CancellationToken ct = default)
        {
            var lesson = await _localRepo.GetByUidAsync(lessonUid, ct);
            if (lesson == null) return null;

            var native = await _transService.GetTranslationAsync(langNative, "Lesson", "LessonTitle", lessonUid);
            lesson.NativeTitle = native ?? "";

            return lesson;
        }

        public async Task<LessonWrapper?> GetByCourseUidAsync(string courseUid, string langNative, CancellationToken ct = default)
        {
            // 無課程不用做
            if (string.IsNullOrEmpty(courseUid))
                return null;

            // Returns the single lesson the repository picks for the course, or null when it finds
            // none.
            var lesson = await _localRepo.GetByCourseUidAsync(courseUid, ct);
            if (lesson == null) return null;

            var native = await _transService.GetTranslationAsync(langNative, "Lesson", "LessonTitle", lesson.LessonUid);
            lesson.NativeTitle = native ?? "";

            // 2. 再問 API 按讚狀態：
            var status = await _remoteApi.GetLikeStatusAsync(lesson.LessonUid, ct);
            return new LessonWrapper(lesson, status.IsLikedByCurrentUser, status.LikeCount);
        }

        public Task<int> GetNextLessonNumberAsync(string courseUid)
        {
            return _localRepo.GetNextLessonNumberAsync(courseUid);
        }

        // 取得 LessonWrapper 列表（依條件） userId 可篩選公開，或私下課程
        public async Task<List<LessonWrapper>> GetListAsync(
            string userId, LessonScope scope, string level, string courseUid, string keyword, string langTarget, string langNative, 
            CancellationToken ct = default)
        {
            // 1) 基礎收藏清單（先抓收藏與UI需求的欄位）
            var list = await _localRepo.GetListAsync(userId, scope, level, courseUid, keyword, langTarget, ct);
            // An empty result returns before any translation lookup or remote like request.
            if (list.Count == 0) { return new List<LessonWrapper>(); }

            var uids = list.Select(x => x.LessonUid).ToList();

            // 2) 先替換ID成其他語言的文字顯示在UI
            var transDict = await _transService.GetTranslationsAsync(langNative, "Lesson", "LessonTitle", uids);
            foreach (var lesson in list)
            {
                // A title is overlaid only when a translation exists and is not blank. Otherwise
                // LangNative and NativeTitle keep whatever the repository loaded.
                if (transDict.TryGetValue(lesson.LessonUid, out var native) && !string.IsNullOrWhiteSpace(native))
                {
                    lesson.LangNative = langNative;
                    lesson.NativeTitle = native;
                }
            }

            // A single batch request fetches like state for every listed uid.
            var likes = await _remoteApi.GetLikeStatusBatchAsync(uids, ct);
            var likeDict = likes.ToDictionary(x => x.LessonUid);

            var wrappers = list
                .Select(l =>
                {
                    // Lessons the API returned no status for get not-liked and zero likes.
                    // Example: uids A, B, C with statuses for A (liked, 5) and C (not liked, 2)
                    // give wrappers A(true,5), B(false,0), C(false,2).
                    if (likeDict.TryGetValue(l.LessonUid, out var s))
                        return new LessonWrapper(l, s.IsLikedByCurrentUser, s.LikeCount);
                    return new LessonWrapper(l, false, 0);
                })
                .ToList();

            return wrappers;
        }

        /// <summary>
        /// Lists the user's courses from the local store. When some titles have no native
        /// translation, it generates them in one translator batch, stores them, and re-reads the
        /// dictionary before overlaying titles.
        /// </summary>
        public async Task<List<Lesson>> GetMyCourseListAsync(string userId, string langTarget, string langNative, CancellationToken ct = default)
        {
            var list = await _localRepo.GetMyCourseListAsync(userId, langTarget, ct);
            if (list.Count == 0) { return new List<Lesson>(); }

            var uids = list.Select(x => x.LessonUid).ToList();

            // 2) 先替換ID成其他語言的文字顯示在UI
            var transDict = await _transService.GetTranslationsAsync(langNative, "Lesson", "LessonTitle", uids);

            // 3) Safety: if not all rows produced translation, best-effort translate and cache once
            //    (優先只翻缺失者；這個你可以依成本決定要不要開)
            if (transDict.Count < list.Count)
            {
                // A lesson counts as missing only when its uid has no entry at all. An entry with
                // blank text counts as present, so it is neither retranslated nor shown. Example:
                // 5 lessons with entries for 3 → Count 3 < 5, and the 2 missing titles go out in
                // one batch.
                var missing = list.Where(l => !transDict.ContainsKey(l.LessonUid)).ToList();
                if (missing.Any())
                {
                    // 為了統一 session/歷程/快取，至少要傳入一個 lessonUid 當 Session ID
                    string lessonUid = missing[0].LessonUid;

                    var toTrans = missing.Select(x => x.LessonTitle).ToList();

                    IReadOnlyList<string> transleds = await _translator.TranslateBatchAsync(lessonUid, toTrans, langNative, langTarget, false, false, ct);

                    List<Translation> translist = new();
                    for (int i = 0; i < missing.Count; i++)
                    {
                        var l = missing[i];
                        // transleds[i] is paired with missing[i] by position, the same way
                        // BatchTranslate pairs its results.
                        var native = transleds[i];
                        // These rows carry Vendor and Model from the fields set in the
                        // constructor, and both CreatedBy and UpdatedBy are the caller's userId.
                        var title = new Translation()
                        {
                            LessonUid = l.LessonUid,
                            TransLang = langNative,
                            SourceLang = langTarget,
                            SourceTable = "Lesson",
                            SourceField = "LessonTitle",
                            SourceUid = l.LessonUid,
                            TranslationText = native,
                            Vendor = _provider,
                            Model = _model,
                            CreatedBy = userId,
                            UpdatedBy = userId
                        };
                        translist.Add(title);
                    }

                    // The dictionary is re-read from the translation service rather than merged
                    // from transleds in memory, so only rows the service returns are applied.
                    await _transService.AddItemsAsync(translist, ct);

                    // 再查一次補全
                    transDict = await _transService.GetTranslationsAsync(langNative, "Lesson", "LessonTitle", uids);
                }
            }

            // 5) 覆寫本體暫存給畫面顯示（不影響 DB）
            // ★ EF Core不建議直接改entity屬性顯示在UI的話，使用ViewModel或是呼叫不會存回資料庫的SpecificAsNoTracking...
            var fixedList = list.Select(l =>
            {
                // Sets properties on the loaded Lesson objects themselves; the Select returns the
                // same instances, not copies.
                if (transDict.TryGetValue(l.LessonUid, out var native) && !string.IsNullOrWhiteSpace(native))
                {
                    l.LangNative = langNative;  // C#的「物件參考」與setter邏輯
                    l.NativeTitle = native;
                }
                return l;
            }).ToList();

            return fixedList;
        }

        public async Task<List<string>> GetUidsByLangAsync(string sourceLang, CancellationToken ct = default)
        {
            return await _localRepo.GetUidsByLangAsync(sourceLang, ct);
        }

        public async Task<List<(string, string)>> GetListByUidsAsync(IEnumerable<string> lessonUids, CancellationToken ct = default)
        {
            return await _localRepo.GetListByUidsAsync(lessonUids, ct);
        }
    }
}
