using Zalrator.Contracts.Shared;

namespace RenraVel.Services.Sync;

/// <summary>
/// Sync service for lesson items (e.g., vocabulary words, phrases) with support for renew and delete operations.
/// </summary>
public interface ILessonItemSyncService : IEntitySyncService
{
    /// <summary>
    /// Enqueues or renews a lesson word item, buffering the operation for later synchronization.
    /// </summary>
    /// <param name="itemUid">The unique identifier of the lesson item.</param>
    /// <param name="dto">The renew operation data transfer object.</param>
    /// <param name="ct">The cancellation token to observe for asynchronous cancellation.</param>
    Task EnqueueOrRenewLessonWordAsync(string itemUid, RenewLessonWordDto dto, CancellationToken ct = default);

    /// <summary>
    /// Enqueues or soft-deletes a lesson item, buffering the operation for later synchronization.
    /// </summary>
    /// <param name="itemUid">The unique identifier of the lesson item.</param>
    /// <param name="dto">The lesson item DTO of the item to delete.</param>
    /// <param name="ct">The cancellation token to observe for asynchronous cancellation.</param>
    Task EnqueueOrDeleteLessonItemAsync(string itemUid, LessonItemDto dto, CancellationToken ct = default);
}
