/*
 * Links users to lessons through the user id and lesson uid pair. A link can be added from an
 * entity or from the two keys alone, upserted singly or as a range, updated, deleted or removed.
 * Links are read per user or as changes since a time.
 */
using Zalrator.Domain.Entities;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Zalrator.Domain.Interfaces;

public interface IUserLessonLinkRepository
{
    Task<UserLessonLink?> GetAsync(string userId, string lessonUid, CancellationToken ct = default);
    Task UpsertAsync(UserLessonLink link, CancellationToken ct = default);
    Task UpsertRangeAsync(IEnumerable<UserLessonLink> links, CancellationToken ct = default);
    Task UpdateAsync(UserLessonLink link, CancellationToken ct = default);
    Task DeleteAsync(string userId, string lessonUid, CancellationToken ct = default);
    Task<List<UserLessonLink>> GetByUserAsync(string userId, CancellationToken ct = default);
    Task AddAsync(UserLessonLink link, CancellationToken ct = default);
    Task AddAsync(string userId, string lessonUid, CancellationToken ct = default);
    Task RemoveAsync(string userId, string lessonUid, CancellationToken ct = default);
    /// <summary>
    /// Returns Lesson entities rather than links, filtered by the target language code.
    /// </summary>
    Task<List<Lesson>> GetListAsync(string userId, string langTarget, CancellationToken ct = default);
    Task<List<UserLessonLink>> GetChangedListAsync(string userId, DateTime? since, CancellationToken ct = default);
}
