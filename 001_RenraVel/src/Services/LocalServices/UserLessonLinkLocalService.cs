/*
 * Keeps user-to-lesson links in the local repository and lists a user's linked lessons with
 * native-language titles overlaid from stored translations. Upsert and removal pass straight
 * through to the repository, and only the listing adds logic of its own.
 */
using Zalrator.Application.Extensions;
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using RenraVel.Models;

namespace RenraVel.Services.LocalServices
{
    public class UserLessonLinkLocalService : IUserLessonLinkLocalService
    {
        private readonly IUserLessonLinkRepository _repo;
        private readonly ILessonRepository _lessonRepo;

        private readonly ITranslationService _transService;

        public UserLessonLinkLocalService(IUserLessonLinkRepository repo, ILessonRepository lessonRepo, ITranslationService transService) 
        { 
            _repo = repo;
            _lessonRepo = lessonRepo;
            _transService = transService;
        }

        public async Task UpsertAsync(UserLessonLink link, CancellationToken ct = default)
        {
            await _repo.UpsertAsync(link, ct);
        }

        /// <summary>
        /// Removal matches by user and lesson pair, not by link uid.
        /// </summary>
        public async Task RemoveAsync(string userId, string lessonUid, CancellationToken ct = default)
        {
            await _repo.RemoveAsync(userId, lessonUid, ct);
        }

        /// <summary>
        /// Any translation entry found is applied, even one with blank text, and an empty list
        /// still makes the translation lookup with no uids. Lessons with no entry keep the
        /// LangNative and NativeTitle the repository loaded.
        /// </summary>
        public async Task<List<Lesson>> GetListAsync(string userId, string langTarget, string langNative, CancellationToken ct = default)
        {
            var list = await _repo.GetListAsync(userId, langTarget, ct);

            var uids = list.Select(x => x.LessonUid).ToList();

            // 2) 先替換ID成其他語言的文字顯示在UI
            var transDict = await _transService.GetTranslationsAsync(langNative, "Lesson", "LessonTitle", uids);
            foreach (var lesson in list)
            {
                if (transDict.TryGetValue(lesson.LessonUid, out var native))
                {
                    lesson.LangNative = langNative;
                    lesson.NativeTitle = native;
                }
            }

            return list;
        }
    }
}
