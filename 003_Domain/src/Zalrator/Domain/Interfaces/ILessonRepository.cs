/*
 * Declares storage for lessons: upserts, a replace-all per owner, add, update and delete, and a
 * synced-time update. It also covers existence checks by owner, the next lesson number per course,
 * and lists filtered by scope, level, course, keyword and target language. Summaries by query and
 * changes since an optional time within a course complete it. SaveChangesAsync is exposed on its
 * own, apart from every other write.
 */
using Zalrator.Domain.Entities;
using System;
using System.Collections.Generic;

namespace Zalrator.Domain.Interfaces;

public interface ILessonRepository
{
    Task UpsertAsync(Lesson entity, CancellationToken ct = default);
    Task UpdateSyncedAtAsync(string lessonUid, DateTime syncedAt, CancellationToken ct = default);
    Task UpsertRangeAsync(IEnumerable<Lesson> entities, CancellationToken ct = default);
    Task ReplaceAllByOwnerAsync(string ownerUserId, IEnumerable<Lesson> newLessons, CancellationToken ct = default);
    Task SaveChangesAsync(CancellationToken ct = default);
    Task AddAsync(Lesson lesson, CancellationToken ct = default);
    Task UpdateAsync(Lesson lesson, CancellationToken ct = default);
    Task DeleteAsync(string userId, string lessonUid, CancellationToken ct = default);
    Task<bool> ExistsAsync(string lessonUid, string ownerUserId, CancellationToken ct = default);
    /// <summary>
    /// The nullable return type marks that no lesson may exist for the uid.
    /// </summary>
    Task<Lesson?> GetByUidAsync(string lessonUid, CancellationToken ct = default);
    Task<Lesson?> GetByCourseUidAsync(string courseUid, CancellationToken ct = default);
    Task<int> GetNextLessonNumberAsync(string courseUid, CancellationToken ct = default);    
    /// <summary>
    /// Five filters are passed positionally as plain strings, plus a LessonScope.
    /// </summary>
    Task<List<Lesson>> GetListAsync(string userId, LessonScope scope, string level, string courseUid, string keyword, string langTarget, CancellationToken ct = default);
    Task<List<Lesson>> GetMyCourseListAsync(string userId, string langTarget, CancellationToken ct = default);
    Task<List<string>> GetUidsByLangAsync(string sourceLang, CancellationToken ct = default);
    /// <summary>
    /// Returns only uid and title pairs, not full Lesson entities.
    /// </summary>
    Task<List<(string LessonUid, string Title)>> GetListByUidsAsync(IEnumerable<string> lessonUids, CancellationToken ct = default);
    Task<List<Lesson>> GetListByCourseUidAsync(string courseUid, CancellationToken ct = default);
    Task<IReadOnlyList<Lesson>> SummarizeByIdsAsync(IEnumerable<string> lessonUids, string query, CancellationToken ct = default);
    Task<List<Lesson>> GetSummariesAsync(string query, CancellationToken ct = default);
    Task<List<Lesson>> GetChangedListAsync(string userId, DateTime? since, string courseUid, CancellationToken ct = default);
}    
