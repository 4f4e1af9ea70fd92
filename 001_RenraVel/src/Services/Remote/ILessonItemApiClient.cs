/*
 * Remote lesson item calls: renew a word in a lesson, delete an item, map item uids back to lesson
 * uids, and pull one lesson's items changed since a time.
 */
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;
using System.Threading;
using System.Threading.Tasks;

namespace RenraVel.Services.Remote
{
    public interface ILessonItemApiClient
    {
        Task<bool> RenewLessonWordAsync(RenewLessonWordDto dto, CancellationToken ct);
        Task<bool> DeleteLessonItemAsync(LessonItemDto dto, CancellationToken ct);

        /// <summary>
        /// Accepts any read-only collection of item uids and may return null.
        /// </summary>
        Task<List<string>?> ResolveLessonUidsAsync(IReadOnlyCollection<string> lessonItemUids, CancellationToken ct = default);

        Task<List<LessonItem>?> GetChangedListAsync(DateTime? since, string lessonUid, CancellationToken ct = default);
    }
}
