/*
 * Declares the persistence contract for flashcard review history. It covers bulk writes and a
 * pending-batch read. That read is paired with a mark-synced call that takes history uids and one
 * timestamp. It also covers lookups by uid, by query object or by learning item, and per-user
 * aggregates over a UTC window filtered by session type.
 */
using Zalrator.Domain.Entities;
using Zalrator.Domain.ReadModels;

namespace Zalrator.Domain.Interfaces;
public interface IFlashcardHistoryRepository
{
    Task UpsertRangeAsync(IEnumerable<FlashcardHistory> entities, CancellationToken ct = default);
    Task AddAsync(FlashcardHistory entity, CancellationToken ct = default);
    Task AddRangeAsync(IEnumerable<FlashcardHistory> entities, CancellationToken ct = default);
    /// <summary>
    /// Unlike UpsertRangeAsync, this takes an indexed read-only list and has no default token, so
    /// every caller must pass one.
    /// </summary>
    Task UpsertBatchAsync(IReadOnlyList<FlashcardHistory> histories, CancellationToken ct);
    Task<List<FlashcardHistory>> LoadPendingBatchAsync(int take, CancellationToken ct = default);
    Task MarkSyncedAsync(IEnumerable<string> historyUids, DateTime syncedAtUtc, CancellationToken ct = default);
    Task<FlashcardHistory> GetAsync(string historyUid, CancellationToken ct = default);
    Task<IReadOnlyList<FlashcardHistory>> QueryAsync(FlashcardHistoryQuery query, CancellationToken ct = default);
    /// <summary>
    /// take defaults to 100 when the caller omits it.
    /// </summary>
    Task<IReadOnlyList<FlashcardHistory>> GetByLearningItemAsync(string userId, string learningItemUid, int take = 100, CancellationToken ct = default);
    Task<IReadOnlyList<DailyStatDto>> GetDailyStatsAsync(string userId, DateTime fromUtc, DateTime toUtc, string sessionType, CancellationToken ct = default);
    Task<SummaryDto> GetSummaryAsync(string userId, DateTime fromUtc, DateTime toUtc, string sessionType, CancellationToken ct = default);
    Task<ItemProgressDto> GetItemProgressAsync(string userId, string learningItemUid, CancellationToken ct = default);
    Task<List<FlashcardHistory>> GetChangedListAsync(string userId, DateTime? since, CancellationToken ct = default);
}
