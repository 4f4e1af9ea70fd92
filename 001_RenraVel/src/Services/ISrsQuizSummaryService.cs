/*
 * Contract for SRS quiz summaries of a user's learning books, for one book, for each item in a
 * book, or for many books at once; the per-item and multi-book calls return dictionaries keyed by
 * string.
 */
using Zalrator.Contracts.Shared;

namespace RenraVel.Services
{
    public interface ISrsQuizSummaryService
    {
        Task<SrsQuizSummaryDto> GetBookSummaryAsync(string userId, string learningBookUid, CancellationToken ct = default);
        Task<Dictionary<string, SrsQuizSummaryDto>> GetItemSummariesAsync(string userId, string learningBookUid, CancellationToken ct = default);
        Task<Dictionary<string, SrsQuizSummaryDto>> GetBookSummariesAsync(string userId, IEnumerable<string> learningBookUids, CancellationToken ct = default);
    }
}
