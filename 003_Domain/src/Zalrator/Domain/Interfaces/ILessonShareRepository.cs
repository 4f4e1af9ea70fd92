/*
 * Declares storage for lesson shares from an owner to target users: an existence check, add,
 * upsert and removal. Reads return targets, counts, lessons shared to a user, and the owner's
 * published summaries filtered by keyword, target language and VisibilityLevel.
 */
using Zalrator.Domain.Entities;
using Zalrator.Domain.ReadModels;

namespace Zalrator.Domain.Interfaces;

public interface ILessonShareRepository
{
    Task<bool> ExistsAsync(string lessonUid, string ownerUserId, string targetUserId, CancellationToken ct = default);
    Task AddAsync(LessonShare share, CancellationToken ct = default);
    Task UpsertAsync(LessonShare share, CancellationToken ct = default);
    Task UpsertRangeAsync(IEnumerable<LessonShare> shares, CancellationToken ct = default);
    /// <summary>
    /// Removal is addressed by lesson uid and target user id, not by share uid.
    /// </summary>
    Task RemoveAsync(string lessonUid, string targetUserId, CancellationToken ct = default);
    Task<LessonShare?> GetByUidAsync(string shareUid, CancellationToken ct = default);
    Task<List<LessonShare>> ListTargetsAsync(string lessonUid, CancellationToken ct = default);
    Task<int> CountTargetsAsync(string lessonUid, CancellationToken ct = default);
    Task<List<string>> ListLessonUidsSharedToAsync(string myUserId, CancellationToken ct = default);
    Task<IReadOnlyList<MyPublishedSummary>> ListMyPublishedSummaryAsync(string ownerId, string? keyword, string langTarget, VisibilityLevel visibility, CancellationToken ct = default);
    Task<List<LessonShare>> GetTargetsByLessonAsync(string ownerUserId, string lessonUid, CancellationToken ct = default);
    /// <summary>
    /// Paged by page and pageSize, which default to 1 and 50; keyword is nullable.
    /// </summary>
    Task<List<SharedLessonBrief>> GetLessonsSharedToTargetAsync(string ownerUserId, string targetUserId, string? keyword, string langTarget, int page = 1, int pageSize = 50, CancellationToken ct = default);
    Task<List<LessonShare>> GetChangedListAsync(string userId, DateTime? since, CancellationToken ct = default);
}
