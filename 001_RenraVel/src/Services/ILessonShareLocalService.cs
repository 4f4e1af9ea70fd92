/*
 * Contract for local lesson sharing: writes add, remove or batch-update share targets, and reads
 * list the targets of a lesson, the owner's published lessons, searchable own lessons, and lessons
 * shared to a given target user.
 */
namespace RenraVel.Services
{
    public interface ILessonShareLocalService
    {
        // Write
        Task UpdateTargetsAsync(string lessonUid, string userId, List<string> shareUserIds, List<string> unshareUserIds, CancellationToken ct = default);
        /// <summary>
        /// Shares one lesson with one target user and returns a bool outcome; UnshareAsync removes
        /// a single owner and target pair.
        /// </summary>
        Task<bool> ShareAsync(string lessonUid, string ownerUserId, string targetUserId, CancellationToken ct = default);
        Task UnshareAsync(string lessonUid, string ownerUserId, string targetUserId, CancellationToken ct = default);

        // Reads
        Task<IReadOnlyList<Zalrator.Domain.Entities.LessonShare>> ListTargetsAsync(string lessonUid, CancellationToken ct = default);
        Task<IReadOnlyList<Zalrator.Domain.ReadModels.MyPublishedSummary>> ListMyPublishedSummaryAsync(
            string ownerId,
            string keyword,
            string langTarget,
            string langNative,
            VisibilityLevel visibility,
            CancellationToken ct = default);
        /// <summary>
        /// Searches the owner's own lessons by keyword and language pair, capped at 50 results by
        /// default.
        /// </summary>
        Task<List<Zalrator.Domain.ReadModels.LessonOption>> SearchMyOwnLessonsAsync(
            string ownerUserId,
            string keyword,
            string langTarget,
            string langNative,
            int take = 50,
            CancellationToken ct = default);

        Task<List<Zalrator.Contracts.Shared.ShareTargetBrief>> GetTargetsByLessonAsync(
            string ownerUserId, string lessonUid, CancellationToken ct = default);

        /// <summary>
        /// Paged: page defaults to 1 with 50 results per page, and the keyword is optional.
        /// </summary>
        Task<List<Zalrator.Domain.ReadModels.SharedLessonBrief>> GetLessonsSharedToTargetAsync(
            string ownerUserId,
            string targetUserId,
            string langTarget,
            string langNative,
            string? keyword = null,
            int page = 1,
            int pageSize = 50,
            CancellationToken ct = default);
    }
}
