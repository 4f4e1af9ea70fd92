/*
 * Maps lessons found for an optional query into summary records for listing.
 */
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using Zalrator.Domain.ReadModels;
using System.Threading;
using System.Threading.Tasks;

namespace RenraVel.Services
{
    public class OfficialLessonReadService : IOfficialLessonReadService
    {
        private readonly ILessonRepository _repo;

        public OfficialLessonReadService(ILessonRepository repo)
        {
            _repo = repo;
        }

        public async Task<List<OfficialLessonSummary>> GetSummariesAsync(string? query, CancellationToken ct = default)
        {
            List<Lesson> result = await _repo.GetSummariesAsync(query, ct);
            // The fifth value is the number of lessons returned, so it is the same on every
            // summary. With 3 lessons, each summary carries 3.
            return result
                .Select(l => new OfficialLessonSummary(
                    l.LessonUid,
                    l.LessonTitle,
                    l.LangTarget,
                    l.LangNative,
                    result.Count,
                    l.UpdatedAt))
                .ToList();
        }
    }
}
