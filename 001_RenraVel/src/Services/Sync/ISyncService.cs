namespace RenraVel.Services.Sync;

/// <summary>
/// Service for managing data synchronization between local and cloud databases.
/// </summary>
public interface ISyncService
{
    /// <summary>
    /// Synchronizes all lesson-related entities from the cloud database to the local database.
    /// </summary>
    /// <param name="ct">The cancellation token to observe for asynchronous cancellation.</param>
    Task SyncAllAsync(CancellationToken ct = default);
}
