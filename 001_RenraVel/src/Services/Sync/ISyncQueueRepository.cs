using Zalrator.Domain.Entities;

namespace RenraVel.Services.Sync;

/// <summary>
/// Manages the sync queue that buffers upload operations when offline.
/// </summary>
public interface ISyncQueueRepository
{
    /// <summary>
    /// Retrieves all pending sync queue items, ordered by creation time.
    /// </summary>
    /// <param name="ct">The cancellation token to observe for asynchronous cancellation.</param>
    Task<List<SyncQueue>> PeekAllAsync(CancellationToken ct = default);

    /// <summary>
    /// Enqueues an item to be synchronized later.
    /// </summary>
    /// <typeparam name="T">The type of the payload.</typeparam>
    /// <param name="entityType">The entity type (e.g., "lesson", "lesson_item").</param>
    /// <param name="actionType">The action type (e.g., "upsert", "delete", "renew").</param>
    /// <param name="entityKey">The unique key of the entity.</param>
    /// <param name="payload">The payload data to be serialized.</param>
    /// <param name="ct">The cancellation token to observe for asynchronous cancellation.</param>
    Task EnqueueAsync<T>(string entityType, string actionType, string entityKey, T payload, CancellationToken ct = default);

    /// <summary>
    /// Marks an item as tried and sets its success state and optional error message.
    /// </summary>
    /// <param name="id">The identifier of the queued item.</param>
    /// <param name="success">Whether the sync was successful.</param>
    /// <param name="error">The optional error message if sync failed.</param>
    /// <param name="ct">The cancellation token to observe for asynchronous cancellation.</param>
    Task MarkAsTriedAsync(int id, bool success, string? error = null, CancellationToken ct = default);

    /// <summary>
    /// Retrieves the count of pending sync queue items.
    /// </summary>
    /// <param name="ct">The cancellation token to observe for asynchronous cancellation.</param>
    Task<int> CountAsync(CancellationToken ct = default);

    /// <summary>
    /// Clears all successfully synchronized items from the queue.
    /// </summary>
    /// <param name="ct">The cancellation token to observe for asynchronous cancellation.</param>
    Task ClearSucceededAsync(CancellationToken ct = default);
}
