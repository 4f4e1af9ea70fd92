/*
 * Keeps lesson items in step with the remote service in both directions. A pull fetches the items
 * changed for one lesson since a stored per-scope time, upserts them locally and moves that time
 * to the newest server change time. The renew-word and delete-item writes call the service at once
 * when online. They fall back to the sync queue when offline, when the call returns false or when
 * it throws, and ProcessActionAsync later replays the queued entries by action name. After a
 * remote write the matching local row gets a fresh SyncedAt stamp.
 */
using RenraVel.Helpers;
using RenraVel.Models;
using RenraVel.Services.Remote;
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;

namespace RenraVel.Services.Sync;

public sealed class LessonItemSyncService : ILessonItemSyncService
{
    private readonly ILessonItemRepository _localRepo;
    private readonly ILessonItemApiClient _remoteApi;
    /// <summary>
    /// Holds the last pulled server change time for each scope key.
    /// </summary>
    private readonly ISyncStateRepository<LessonItem> _syncRepo;
    /// <summary>
    /// Deferred writes are stored here as entity name, action, key and payload, and come back later
    /// through ProcessActionAsync.
    /// </summary>
    private readonly ISyncQueueRepository _queueRepo;
    private readonly ILogger<LessonItemSyncService> _logger;

    /// <summary>
    /// Written as the entity type of every queue entry this service creates, so replayed entries
    /// can be routed back here.
    /// </summary>
    public string EntityName => "LessonItem";

    public LessonItemSyncService(
        ILessonItemRepository localRepo,
        ILessonItemApiClient remoteRepo,
        ISyncStateRepository<LessonItem> syncRepo,
        ISyncQueueRepository queueRepo,
        ILogger<LessonItemSyncService> logger)
    {
        _localRepo = localRepo;
        _remoteApi = remoteRepo;
        _syncRepo = syncRepo;
        _queueRepo = queueRepo;
        _logger = logger;
    }

    /// <summary>
    /// Replays one queued write. The action name picks the payload type, which must match what
    /// EnqueueActionAsync queued: RenewLessonWordDto for renew, LessonItemDto for delete. It
    /// returns false for an unknown action, a payload that cannot be read, a failed remote call or
    /// any exception, and exceptions are logged instead of thrown.
    /// </summary>
    public async Task<bool> ProcessActionAsync(SyncQueue action, CancellationToken ct = default)
    {
        try
        {
            switch (action.ActionType)
            {
                case "RenewLessonWord":
                    var dtoR = action.GetPayload<RenewLessonWordDto>();
                    if (dtoR is null) return false;
                    var success = await _remoteApi.RenewLessonWordAsync(dtoR, ct);
                    // The local row is found by the item uid inside the payload, not by the queue
                    // key.
                    var localItemR = await _localRepo.GetByUidAsync(dtoR.LessonItemUid, ct);
                    if (localItemR is not null)
                    {
                        localItemR.SyncedAt = DateTime.UtcNow;
                        await _localRepo.UpsertAsync(localItemR, ct);
                    }
                    return success;

                case "DeleteLessonItem":
                    var dtoD = action.GetPayload<LessonItemDto>();
                    if (dtoD == null) return false;
                    var ok = await _remoteApi.DeleteLessonItemAsync(dtoD, ct);
                    // after DeleteLessonItem success
                    if (ok)
                    {
                        // The local row is not removed here; its UpdatedAt and SyncedAt are both
                        // set to the current UTC time.
                        var localItemD = await _localRepo.GetByUidAsync(dtoD.LessonItemUid, ct);
                        if (localItemD is not null)
                        {
                            localItemD.UpdatedAt = DateTime.UtcNow;
                            localItemD.SyncedAt = DateTime.UtcNow;
                            await _localRepo.UpsertAsync(localItemD, ct);
                        }
                    }
                    return ok;
                default:
                    return false;
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error processing Learning sync for {Uid}", action.QueueUid);
            return false;
        }
    }
    //Read
    /// <summary>
    /// Background sync for a given (userUid, lessonUid) pair.
    /// </summary>
    public async Task<int> SyncFromRemoteAsync(string scopeKey, CancellationToken ct = default)
    {
        // scopeKey = "userUid|lessonUid"
        if (!SyncScopeHelper.TrySplit2(scopeKey, out var userUid, out var lessonUid))
            return 0;
        // The sync state repository is shared with the overrides pull, which sets its own entity,
        // so the item pull sets its entity before reading the timestamp.
        _syncRepo.SetEntity(EntityName);
        // A scope never pulled before has no stored time, so its first pull asks for every change
        // since DateTime.MinValue.
        var since = await _syncRepo.GetLastSyncedAtAsync(scopeKey, ct) ?? DateTime.MinValue;
        // Only lessonUid narrows the remote query. A key that does not split into two parts has
        // already returned 0 without touching the network.
        var remoteList = await _remoteApi.GetChangedListAsync(since, lessonUid, ct);
        if (remoteList is null || remoteList.Count == 0)
            return 0;
        // Rows are stored before the cursor moves, so a failed upsert leaves the old time in place
        // and the same changes are fetched again on the next pull.
        await _localRepo.UpsertRangeAsync(remoteList, ct);

        // The cursor is the latest change time sent by the service, not the device clock.
        var cursor = remoteList.Max(x => (DateTime?)x.UpdatedAt) ?? since;
        // Example: items stamped 09:00 and 09:05 leave 09:05 stored, and the next pull asks for
        // changes since 09:05. The count returned is the number of rows received, not the number
        // that differed locally.
        await _syncRepo.SetLastSyncedAtAsync(scopeKey, cursor, ct);
        return remoteList.Count;
    }
    public async Task<int> SyncFromRemoteAndNotifyAsync(
        string scopeKey,
        Action? onRemoteUpdated = null,
        CancellationToken ct = default)
    {
        // Offline means no attempt and a result of 0. Any exception from the pull is logged and
        // also gives 0, so callers never see it.
        if (!NetworkService.IsWebOnline)
            return 0;

        try
        {
            var changed = await SyncFromRemoteAsync(scopeKey, ct);

            // The callback is marshalled to the UI thread and runs only when at least one row
            // arrived.
            if (changed > 0 && onRemoteUpdated is not null)
                await MainThread.InvokeOnMainThreadAsync(onRemoteUpdated);

            return changed;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "LessonItem background sync failed: {scopeKey}", scopeKey);
            return 0;
        }
    }

    //write
    public Task EnqueueOrRenewLessonWordAsync(
          string entityKey,
          RenewLessonWordDto dto,
          CancellationToken ct = default)
        => EnqueueActionAsync("RenewLessonWord", entityKey, dto, ct);

    public Task EnqueueOrDeleteLessonItemAsync(
          string entityKey,
          LessonItemDto dto,
          CancellationToken ct = default)
        => EnqueueActionAsync("DeleteLessonItem", entityKey, dto, ct);

    /// <summary>
    /// Offline writes go straight to the queue. Online, the remote call runs first, and the payload
    /// is queued only if that call returns false or throws. The generic payload is cast back
    /// through object to the DTO that the action needs; a mismatched type throws inside the lambda
    /// and so ends up queued.
    /// </summary>
    private Task EnqueueActionAsync<TPayload>(
       string action, string key, TPayload payload, CancellationToken ct)
    {
        if (!NetworkService.IsWebOnline)
            return _queueRepo.EnqueueAsync(EntityName, action, key, payload, ct);

        return TryRemoteOrEnqueueAsync(
            async () =>
            {
                bool ok = action switch
                {
                    "RenewLessonWord" => await _remoteApi.RenewLessonWordAsync((RenewLessonWordDto)(object)payload!, ct),
                    "DeleteLessonItem" => await _remoteApi.DeleteLessonItemAsync((LessonItemDto)(object)payload!, ct),
                    _ => false
                };
                // after Remote set success
                if (ok)
                {
                    // Here the local row is found by the queue key rather than by a uid from the
                    // payload.
                    var localItem = await _localRepo.GetByUidAsync(key, ct);
                    if (localItem is not null)
                    {
                        if (action == "RenewLessonWord" || action == "DeleteLessonItem")
                        {
                            localItem.UpdatedAt = DateTime.UtcNow;
                            localItem.SyncedAt = DateTime.UtcNow;
                        }
                        await _localRepo.UpdateAsync(localItem, ct);
                    }
                }
                return ok;
            },
            EntityName, action, key, payload, ct);
    }

    /// <summary>
    /// Any false result or exception from the remote call, cancellation included, queues the write.
    /// An exception thrown by EnqueueAsync itself is not caught and reaches the caller.
    /// </summary>
    private async Task TryRemoteOrEnqueueAsync<TPayload>(
            Func<Task<bool>> remoteCall, string entityType, string action, string key,
            TPayload payload, CancellationToken ct)
    {
        try
        {
            bool ok = await remoteCall();
            if (!ok) await _queueRepo.EnqueueAsync(entityType, action, key, payload, ct);
        }
        catch
        {
            await _queueRepo.EnqueueAsync(entityType, action, key, payload, ct);
        }
    }
}
