/*
 * Pulls changed SRS state rows from a remote API into the local repository. It keeps a watermark
 * per scope key, so each pull asks only for rows updated after the newest timestamp received so
 * far. SyncFromRemoteAndNotifyAsync wraps that pull with an online check, error logging and an
 * optional callback on the UI thread. A private helper can also push a payload remotely and fall
 * back to the shared sync queue.
 */
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using RenraVel.Services.Remote;

namespace RenraVel.Services.Sync;

public sealed class SrsStateSyncService :
    ISrsStateSyncService,
    IEntitySyncService
{
    private readonly ISrsStateRepository _localRepo;
    private readonly ISrsStateApiClient _remoteApi;
    private readonly ISyncStateRepository<SrsState> _syncRepo;
    private readonly ISyncQueueRepository _queueRepo;
    private readonly ILogger<SrsStateSyncService> _logger;
    // --- IEntitySyncService ---
    public string EntityName => "SrsState";

    public SrsStateSyncService(
        ISrsStateRepository localRepo,
        ISrsStateApiClient remoteRepo,
        ISyncStateRepository<SrsState> syncRepo,
        ISyncQueueRepository queueRepo,
        ILogger<SrsStateSyncService> logger)
    {
        _localRepo = localRepo;
        _remoteApi = remoteRepo;
        _syncRepo = syncRepo;
        _queueRepo = queueRepo;
        _logger = logger;
    }

    public async Task<bool> ProcessActionAsync(
        SyncQueue action,
        CancellationToken ct = default)
    {
        return false;
    }

public async Task<int> SyncFromRemoteAsync(
        string scopeKey,
        CancellationToken ct = default)
    {
        // With no stored watermark, DateTime.MinValue asks for every remote row. The scope key
        // only selects the watermark and is not sent to the API.
        var last =
            await _syncRepo.GetLastSyncedAtAsync(scopeKey,ct)
            ?? DateTime.MinValue;

        var remoteList =
            await _remoteApi.GetChangedListAsync(last, ct);

        // A null or empty result returns 0 and leaves the watermark unchanged, so the next call
        // asks from the same point.
        if (remoteList == null || remoteList.Count == 0)
            return 0;

        // The newest UpdatedAt received, read before the upsert, not this device's clock.
        var newest = remoteList.Max(x => x.UpdatedAt);

        await _localRepo.UpsertRangeAsync(remoteList, ct);

        // The timestamp is set only after the upsert succeeds, so a failed upsert gets refetched
        // next time.
        await _syncRepo.SetLastSyncedAtAsync(
            scopeKey,
            newest,
            ct);

        return remoteList.Count;
    }

        /// <summary>
        /// Sync remote changes and notify UI on main thread.
        /// Silent on any error.
        /// </summary>
        public async Task<int> SyncFromRemoteAndNotifyAsync(
            string scopeKey,
            Action? onRemoteUpdated = null,
            CancellationToken ct = default)
        {
            // When offline, or when the web mode is not online, it returns 0 without reading or
            // touching the watermark.
            if(!NetworkService.IsWebOnline)
                return 0;

            try
            {
                var changed = await SyncFromRemoteAsync(scopeKey, ct);

                // The callback runs only when at least one row was upserted, and it is marshalled
                // to the UI thread through MainThread.
                if (changed > 0 && onRemoteUpdated != null)
                    await MainThread.InvokeOnMainThreadAsync(onRemoteUpdated);

                return changed;
            }
            catch (Exception ex)
            {
                // Exceptions, cancellation included, are logged and become a 0 result, so a caller
                // cannot tell a failure from having no changes.
                _logger.LogError(ex,"SrsState background sync failed: {scopeKey}", scopeKey);
            }
            return 0;
        }
        
        /// <summary>
        /// Makes the remote call and, if it returns false or throws, stores the payload in the sync
        /// queue under the given entity type, action and key for a later upload pass. If the
        /// enqueue inside the try throws, the catch block enqueues once more; a failure there
        /// propagates.
        /// </summary>
        private async Task TryRemoteOrEnqueueAsync<TPayload>(
        Func<Task<bool>> remoteCall,
        string entityType,
        string action,
        string key,
        TPayload payload,
        CancellationToken ct)
    {
        try
        {
            if (!await remoteCall())
            {
                await _queueRepo.EnqueueAsync(
                    entityType,
                    action,
                    key,
                    payload,
                    ct);
            }
        }
        catch
        {
            await _queueRepo.EnqueueAsync(
                entityType,
                action,
                key,
                payload,
                ct);
        }
    }
}
