namespace RenraVel.Services.Sync;

/// <summary>
/// Service for uploading queued changes to the cloud database when network connectivity is available.
/// </summary>
public interface IUploadSyncService
{
    /// <summary>
    /// Attempts to trigger an upload of all pending changes if conditions permit.
    /// </summary>
    /// <param name="ct">The cancellation token to observe for asynchronous cancellation.</param>
    Task TryKickAsync(CancellationToken ct = default);
}
