using Zalrator.Contracts.Shared;

namespace RenraVel.Services.Sync;

/// <summary>
/// Sync service for lesson entities with support for upsert, delete, and batch addition operations.
/// </summary>
public interface ILessonSyncService : IEntitySyncService, IEntitySyncUpload<LessonAddItemsDto>
{
    /// <summary>
    /// Enqueues or soft-deletes a lesson, buffering the operation for later synchronization.
    /// </summary>
    /// <param name="entityKey">The unique identifier (lessonUid) of the lesson to delete.</param>
    /// <param name="ct">The cancellation token to observe for asynchronous cancellation.</param>
    Task EnqueueOrDeleteAsync(string entityKey, CancellationToken ct = default);
}
