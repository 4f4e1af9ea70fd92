/*
 * Contract for recording flashcard history entries, singly or in batches, and reading them back as
 * queries, daily stats, summaries and per-item progress.
 */
using Zalrator.Domain.ReadModels;

namespace RenraVel.Services
{
    public interface IFlashcardHistoryService
    {
        Task<string> RecordAsync(FlashcardHistoryCreateDto dto, CancellationToken ct = default);
        Task RecordBatchAsync(IEnumerable<FlashcardHistoryCreateDto> dtos, CancellationToken ct = default);
        Task<FlashcardHistoryResult> QueryAsync(FlashcardHistoryQuery query, CancellationToken ct = default);
        /// <summary>
        /// Stats and summary calls take a UTC range and an optional session type filter that
        /// defaults to null.
        /// </summary>
        Task<IReadOnlyList<DailyStatDto>> GetDailyStatsAsync(string userId, DateTime fromUtc, DateTime toUtc, string sessionType = null, CancellationToken ct = default);
        Task<SummaryDto> GetSummaryAsync(string userId, DateTime fromUtc, DateTime toUtc, string sessionType = null, CancellationToken ct = default);
        Task<ItemProgressDto> GetItemProgressAsync(string userId, string learningItemUid, CancellationToken ct = default);
    }
}
