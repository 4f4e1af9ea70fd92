/*
 * Remote lesson calls: batch item insert, lesson delete, like toggling and like-status queries,
 * and pulling lessons changed since a time, optionally within one course.
 */
using RenraVel.Services.Api;
using Zalrator.Application.Models;
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;



namespace RenraVel.Services.Remote
{
    public interface ILessonApiClient
    {
        Task<bool> BatchInsertAsync(LessonAddItemsDto dto, CancellationToken ct = default);
        Task<bool> DeleteAsync(string lessonUid, CancellationToken ct);

        /// <summary>
        /// Returns a non-null status after the toggle, unlike the nullable single and batch status
        /// reads.
        /// </summary>
        Task<LessonLikeStatusDto> ToggleLikeAsync(string lessonUid, CancellationToken ct = default);
        Task<LessonLikeStatusDto?> GetLikeStatusAsync(string lessonUid, CancellationToken ct = default);
        Task<List<LessonLikeStatusDto>?> GetLikeStatusBatchAsync(List<string> lessonUids, CancellationToken ct = default);

        Task<List<Lesson>> GetChangedListAsync(DateTime? since, string? courseUid, CancellationToken ct = default);
    }
}
