/*
 * Fetches official lesson summaries, optionally filtered by a nullable query string.
 */
using Zalrator.Domain.ReadModels;

namespace RenraVel.Services
{
    public interface IOfficialLessonReadService
    {
        Task<List<OfficialLessonSummary>> GetSummariesAsync(string? query, CancellationToken ct = default);
    }
}
