/*
 * Lesson service used by view models. It adds sentence or word lessons together with their items,
 * translations and new words, and it manages a user's library links. Lessons come back either as
 * Lesson entities or as LessonWrapper objects for the UI, with reads taking a language pair. The
 * list overload with onRemoteUpdated lets a caller render local results and be told when remote
 * data changes them. Visibility changes, numbering within a course and uid lookups complete the
 * contract.
 */
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;
using RenraVel.ViewModels;
using System.Threading;
using System.Threading.Tasks;

namespace RenraVel.Services.LocalServices
{
    public interface ILessonLocalService
    {
        Task<List<Lesson>> GetListByCourseUidAsync(string courseUid, CancellationToken ct = default);
        /// <summary>
        /// Works at course level for one target and native language pair and returns no value.
        /// </summary>
        Task BatchTranslate(string courseUid, string langTarget, string langNative, CancellationToken ct = default);

        // ===== LocalEntities =====

        // 문장 레슨 추가(하이브리드 원자 저장: Lesson + Items(+Translations) + UserLessonLink)
        Task AddLessonSentencesAsync(Lesson lesson, List<LessonItem> items, List<Translation> translations, UserLessonLink? link, CancellationToken ct = default);
        // 단어 레슨 추가
        Task AddLessonWordsAsync(bool sync, string? lessonUid, List<LessonItem> items, List<Translation> translations, List<Word> newWords, List<WordForm> newWordForms, CancellationToken ct = default);

        // UserLessonLink
        Task AddToMyLibraryAsync(string userId, string lessonUid, CancellationToken ct = default);
        Task RemoveLessonLinkAsync(string userId, string lessonUid, CancellationToken ct = default);
        Task<List<LessonWrapper>> GetListAsync(string userId, LessonScope scope, string level, string? courseUid, string? keyword, string langTarget, string langNative, Action onRemoteUpdated, CancellationToken ct = default);
        Task AddAsync(Lesson lesson, CancellationToken ct = default);
        Task UpdateAsync(Lesson lesson, CancellationToken ct = default);
        /// <summary>
        /// Changes only one lesson's visibility by uid, without passing the whole Lesson.
        /// </summary>
        Task UpdateVisibilityAsync(string LessonUid, VisibilityLevel newValue, CancellationToken ct = default);
        /// <summary>
        /// Deletion is scoped by userId as well as lessonUid.
        /// </summary>
        Task DeleteAsync(string userId, string lessonUid, CancellationToken ct = default);
        /// <summary>
        /// Returns the UI wrapper, while GetLessonByUidAsync returns the plain entity; both take
        /// langNative and may return null.
        /// </summary>
        Task<LessonWrapper?> GetByUidAsync(string lessonUid, string langNative, CancellationToken ct = default);
        Task<Lesson?> GetLessonByUidAsync(string lessonUid, string langNative, CancellationToken ct = default);
        /// <summary>
        /// Looks up by course rather than by lesson and returns one wrapper, not a list.
        /// </summary>
        Task<LessonWrapper?> GetByCourseUidAsync(string courseUid, string langNative, CancellationToken ct = default);
        /// <summary>
        /// The only method here without a CancellationToken.
        /// </summary>
        Task<int> GetNextLessonNumberAsync(string courseUid);
        // ===== 목록/래퍼(로컬 → 원격 동기화 후, 로컬 재조회) =====
        Task<List<LessonWrapper>> GetListAsync(string userId, LessonScope scope, string level, string? courseUid, string? keyword, string langTarget, string langNative, CancellationToken ct = default);
        // ===== 내 레슨 (UI용 복합 DTO 반환) =====
        Task<List<Lesson>> GetMyCourseListAsync(string userId, string langTarget, string langNative, CancellationToken ct = default);
        /// <summary>
        /// Filters by a single source language and returns only uids.
        /// </summary>
        Task<List<string>> GetUidsByLangAsync(string sourceLang, CancellationToken ct = default);
        /// <summary>
        /// Pairs each requested lesson uid with its course uid, which may be null.
        /// </summary>
        Task<List<(string lessonUid, string? courseUid)>> GetListByUidsAsync(IEnumerable<string> lessonUids, CancellationToken ct = default);
    }
}
