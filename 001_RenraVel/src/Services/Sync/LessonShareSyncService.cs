/*
 * Syncs lesson shares between the device and the remote service. A pull fetches the shares changed
 * since the stored time. It first pulls the lessons behind every share that is not marked for
 * deletion through the lesson sync service, then stores the shares and moves the time. Share and
 * unshare writes call the service directly when online and fall back to the sync queue when
 * offline, on a false result or on an exception. ProcessActionAsync replays the queued entries
 * with the same LessonShareDto payload and stamps the local row's SyncedAt on success.
 */
using RenraVel.Helpers;
using RenraVel.Models;
using RenraVel.Services.Remote;
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using System;
using System.Threading;

namespace RenraVel.Services.Sync;

public class LessonShareSyncService : ILessonShareSyncService
{
    private readonly ILessonShareRepository _localRepo;
    private readonly ILessonShareApiClient _remoteApi;
    private readonly ISyncStateRepository<LessonShare> _syncRepo;
    private readonly ISyncQueueRepository _queueRepo;
    private readonly ILogger<LessonShareSyncService> _logger;
    /// <summary>
    /// Used during a pull to fetch the lessons that incoming shares point to.
    /// </summary>
    private readonly ILessonSyncService _lessonSync;

    public string EntityName => "LessonShare";

    public LessonShareSyncService(
        ILessonShareRepository localRepo,
        ILessonShareApiClient remoteRepo,
        ISyncStateRepository<LessonShare> syncRepo,
        ISyncQueueRepository queueRepo,
        ILogger<LessonShareSyncService> logger,
        ILessonSyncService lessonSync)
    {
        _localRepo = localRepo;
        _remoteApi = remoteRepo;
        _syncRepo = syncRepo;
        _queueRepo = queueRepo;
        _logger = logger;
        _lessonSync = lessonSync;
    }

    /// <summary>
    /// Both actions use one payload type, so it is read before the switch. An unreadable payload,
    /// an unknown action, a false remote result or an exception all return false, and exceptions
    /// are logged.
    /// </summary>
    public async Task<bool> ProcessActionAsync(SyncQueue action, CancellationToken ct)
    {
        try
        {
            var dto = action.GetPayload<LessonShareDto>();
            if (dto is null) return false;
            var success = false;
            LessonShare? localItem = null;

            switch (action.ActionType)
            {
                case "Share":
                    success = await _remoteApi.ShareAsync(dto, ct);
                    if (!success) return false;
                    // after Upload success
                    break;

                case "Unshare":
                    if (dto == null) return false;
                    success = await _remoteApi.UnshareAsync(dto, ct);
                    if (!success) return false;
                    if (dto == null) return false;
                    // after Delete success
                    break;

                default:
                    _logger.LogWarning("Unsupported action type: {Action}", action.ActionType);
                    return false;
            }
            // The local row is found by the queue entry key, which the enqueue methods set to the
            // share uid.
            localItem = await _localRepo.GetByUidAsync(action.EntityKey, ct);
            if (localItem is not null)
            {
                localItem.SyncedAt = DateTime.UtcNow;
                await _localRepo.UpsertAsync(localItem, ct);
            }
            return success;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error processing Lesson sync for {Uid}", action.QueueUid);
            return false;
        }
    }

    //Read
    /// <summary>
    /// Background sync for a given (userUid).
    /// </summary>

    public async Task<int> SyncFromRemoteAsync(string scopeKey = null, CancellationToken ct = default)
    {
        // scopeKey may be null and is passed unchanged to the state repository; it does not narrow
        // the remote query.
        var since = await _syncRepo.GetLastSyncedAtAsync(scopeKey, ct) ?? DateTime.MinValue;
        var remoteList = await _remoteApi.GetChangedListAsync(since, ct);
        if (remoteList is null || remoteList.Count == 0)
            return 0;
        // The cursor is the newest server UpdatedAt received, read before the upsert, which stamps
        // newly added shares with the device clock.
        var cursor = remoteList.Max(x => (DateTime?)x.UpdatedAt) ?? since;
        // Shares marked for deletion are skipped, and each lesson uid is pulled once even if
        // several shares point to it. Example: shares for lessons A, A and B, none being deleted,
        // start two lesson pulls.
        var lessonUids = remoteList.Where(x => !x.IsToDelete).Select(x => x.LessonUid).Distinct().ToList();
        foreach (var lessonUid in lessonUids)
        {
            // Each lesson pull gets its own scope built from the session user id and the lesson
            // uid. Its notify wrapper catches errors and returns 0, so one failing lesson does not
            // stop the loop or the share upsert.
            await _lessonSync.SyncFromRemoteAndNotifyAsync($"{UserSession.Instance.UserId}|{lessonUid}",
                ct: ct);
        }
        //don't separate it from lesson, make it become an independence
        await _localRepo.UpsertRangeAsync(remoteList, ct);

        // The time moves only after the shares are stored. An upsert failure leaves it unchanged,
        // so the same changes come back on the next pull.
        await _syncRepo.SetLastSyncedAtAsync(scopeKey, cursor, ct);
        return remoteList.Count;
    }
    public async Task<int> SyncFromRemoteAndNotifyAsync(
        string scopeKey = null,
        Action? onRemoteUpdated = null,
        CancellationToken ct = default)
    {
        // An offline or failing pull returns 0, and the log shows a placeholder when scopeKey is
        // null. The callback is marshalled to the main thread only when rows arrived.
        if (!NetworkService.IsWebOnline)
            return 0;

        try
        {
            var changed = await SyncFromRemoteAsync(scopeKey, ct);

            if (changed > 0 && onRemoteUpdated is not null)
                await MainThread.InvokeOnMainThreadAsync(onRemoteUpdated);

            return changed;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "SyncFromRemoteInBackgroundAsync failed (scope={Scope})", scopeKey ?? "__global__");
            return 0;
        }
    }

    //write
    public Task EnqueueOrShareAsync(LessonShareDto dto, CancellationToken ct = default)
        => EnqueueActionAsync("Share", dto.ShareUid, dto, ct);

    /// <summary>
    /// Share and unshare both use the share uid as queue key, and ProcessActionAsync and the lambda
    /// below use that key to find the local row.
    /// </summary>
    public Task EnqueueOrUnshareAsync(LessonShareDto dto, CancellationToken ct = default)
        => EnqueueActionAsync("Unshare", dto.ShareUid, dto, ct);
    private Task EnqueueActionAsync<TPayload>(
            string action, string key, TPayload payload, CancellationToken ct)
    {
        if (!NetworkService.IsWebOnline)
            return _queueRepo.EnqueueAsync(EntityName, action, key, payload, ct);
        // The cast happens before the remote attempt, outside the guarded lambda; both public
        // callers pass a LessonShareDto.
        var dto = (LessonShareDto)(object)payload!;
        return TryRemoteOrEnqueueAsync(
            async () =>
            {
                bool ok = action switch
                {
                    "Share" => await _remoteApi.ShareAsync(dto, ct),
                    "Unshare" => await _remoteApi.UnshareAsync(dto, ct),
                    _ => false
                };

                if (ok)
                {
                    // Only a successful remote call touches the local row, and both stamps are set
                    // to the current UTC time.
                    var localItem = await _localRepo.GetByUidAsync(key, ct);
                    if (localItem is not null)
                    {
                        if (action == "Share" || action == "Unshare")
                        {
                            localItem.UpdatedAt = DateTime.UtcNow;
                            localItem.SyncedAt = DateTime.UtcNow;
                        }
                        await _localRepo.UpsertAsync(localItem, ct);
                    }
                }
                return ok;
            },
            EntityName, action, key, payload, ct);
    }

    /// <summary>
    /// Any false result or exception from the remote call queues the payload. An exception thrown
    /// by EnqueueAsync itself reaches the caller.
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
