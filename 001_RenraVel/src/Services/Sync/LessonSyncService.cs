/*
 * Syncs lessons for a course and, through the translation sync service, the translations of each
 * lesson. A pull fetches the lessons changed since the stored time for a user|course scope,
 * upserts them, saves the new time and then pulls translations for each lesson that is not being
 * deleted. Uploads send a LessonAddItemsDto batch, while deletes send only the lesson uid. Both
 * try the service at once when online and queue the action otherwise, and ProcessActionAsync
 * replays those entries. On success the local row gets a SyncedAt stamp; a delete also refreshes
 * UpdatedAt and keeps the row.
 */
using RenraVel.Helpers;
using RenraVel.Models;
using RenraVel.Services.Remote;
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace RenraVel.Services.Sync;

public class LessonSyncService : ILessonSyncService
{
    private readonly ILessonRepository _localRepo;
    private readonly ILessonApiClient _remoteApi;
    private readonly ISyncStateRepository<Lesson> _syncRepo;
    private readonly ISyncQueueRepository _queueRepo;
    private readonly ILogger<LessonSyncService> _logger;
    /// <summary>
    /// Pulls the translations for each lesson that a lesson pull brings in.
    /// </summary>
    private readonly ITranslationSyncService _transSync;

    public string EntityName => "Lesson";

    public LessonSyncService(
        ILessonRepository localRepo,
        ILessonApiClient remoteRepo,
        ISyncStateRepository<Lesson> syncRepo,
        ISyncQueueRepository queueRepo,
        ILogger<LessonSyncService> logger,
        ITranslationSyncService transSync)
    {
        _localRepo = localRepo;
        _remoteApi = remoteRepo;
        _syncRepo = syncRepo;
        _queueRepo = queueRepo;
        _logger = logger;
        _transSync = transSync;
    }

    /// <summary>
    /// Returns true only when the remote call succeeded. False covers an unknown action, an
    /// unreadable upload payload, a failed call and any exception, and exceptions are logged.
    /// </summary>
    public async Task<bool> ProcessActionAsync(SyncQueue action, CancellationToken ct)
    {
        try
        {


            // Upload and Delete are handled here; other action types reach the warning
            // below and return false.
            if (action.ActionType == "Delete")
            {
                // Delete entries carry no payload, so the entity key alone is the lesson uid sent
                // to the service.
                var deleted = await _remoteApi.DeleteAsync(action.EntityKey, ct);
                if (!deleted) return false;

                // The local row stays in place, and its UpdatedAt and SyncedAt both move to the
                // current UTC time.
                var localItem = await _localRepo.GetByUidAsync(action.EntityKey, ct);
                if (localItem is not null)
                {
                    localItem.UpdatedAt = DateTime.UtcNow;
                    localItem.SyncedAt = DateTime.UtcNow;
                    await _localRepo.UpdateAsync(localItem, ct);
                }
                return true;
            }

            if (action.ActionType == "Upload")
            {
                // The upload payload is the same LessonAddItemsDto that EnqueueOrUploadAsync
                // queued.
                var dto = action.GetPayload<LessonAddItemsDto>();
                if (dto is null) return false;

                var success = await _remoteApi.BatchInsertAsync(dto, ct);
                if (!success) return false;

                var localItem = await _localRepo.GetByUidAsync(action.EntityKey, ct);
                if (localItem is not null)
                {
                    localItem.SyncedAt = DateTime.UtcNow;
                    await _localRepo.UpdateAsync(localItem, ct);
                }
                return success;
            }


            _logger.LogWarning("Unsupported action type: {Action}", action.ActionType);
            return false;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error processing Lesson sync for {Uid}", action.QueueUid);
            return false;
        }
    }

    //Read
    /// <summary>
    /// Background sync for a given (userUid, courseUid) pair.
    /// </summary>
    public async Task<int> SyncFromRemoteAsync(
            string scopeKey = null,
            CancellationToken ct = default)
    {
        // scopeKey = "userUid|courseUid"
        if (!SyncScopeHelper.TrySplit2(scopeKey, out var userUid, out var courseUid))
            return 0;

        // A scope with no stored time starts from DateTime.MinValue and so receives every lesson
        // in the course.
        var since = await _syncRepo.GetLastSyncedAtAsync(scopeKey, ct) ?? DateTime.MinValue;
        // Only the course uid narrows the remote query. A key that does not split into two parts
        // has already returned 0.
        var remoteList = await _remoteApi.GetChangedListAsync(since, courseUid, ct);

        if (remoteList is null || remoteList.Count == 0)
            return 0;

        // If the upsert throws, the time is not saved and the same lessons are fetched again on
        // the next pull.
        await _localRepo.UpsertRangeAsync(remoteList, ct);

        // The cursor is the newest server UpdatedAt received. It is saved before translations are
        // pulled, so a translation failure does not cause the lessons to be fetched again.
        var cursor = remoteList.Max(x => (DateTime?)x.UpdatedAt) ?? since;
        await _syncRepo.SetLastSyncedAtAsync(scopeKey, cursor, ct);
        // Lessons marked for deletion get no translation pull, and duplicate uids collapse:
        // lessons X, X and Y lead to two translation pulls.
        var lessonUids = remoteList.Where(x => !x.IsToDelete).Select(x => x.LessonUid).Distinct().ToList();
        foreach (var lessonUid in lessonUids)
        {
            // Each translation pull is scoped by the session user id and the lesson uid, and the
            // pulls are awaited one after another.
            await _transSync.SyncFromRemoteAndNotifyAsync($"{UserSession.Instance.UserId}|{lessonUid}", ct: ct);
        }

        // The count covers the lessons received, not the translations.
        return remoteList.Count;
    }

    public async Task<int> SyncFromRemoteAndNotifyAsync(
        string scopeKey = null,
        Action? onRemoteUpdated = null,
        CancellationToken ct = default)
    {
        // Offline returns 0 without a call. Any exception from the pull or the callback is logged
        // and turned into 0.
        if (!NetworkService.IsWebOnline)
            return 0;

        try
        {
            var changed = await SyncFromRemoteAsync(scopeKey, ct);
            // The callback runs after every pull that did not throw, even one that returned 0.
            if (onRemoteUpdated is not null)
                await MainThread.InvokeOnMainThreadAsync(onRemoteUpdated);
            return changed;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "SyncFromRemoteInBackgroundAsync failed (scope={Scope})", scopeKey ?? "__global__");
            return 0;
        }
    }

    //Write
    public Task EnqueueOrUploadAsync(string entityKey, LessonAddItemsDto dto, CancellationToken ct = default)
    {
        // Offline uploads are queued under the Upload action with the lesson key and the batch as
        // payload.
        if (!NetworkService.IsWebOnline)
            return _queueRepo.EnqueueAsync(EntityName, "Upload", entityKey, dto, ct);
        // Online, the batch insert runs on a pool thread through Task.Run. The returned task
        // completes once the upload and either the local stamp or the fallback enqueue are done.
        return Task.Run(async () =>
        {
            try
            {
                if (await _remoteApi.BatchInsertAsync(dto, ct))
                {
                    var localItem = await _localRepo.GetByUidAsync(entityKey, ct);
                    if (localItem is not null)
                    {
                        localItem.SyncedAt = DateTime.UtcNow;
                        await _localRepo.UpdateAsync(localItem, ct);
                    }
                }
                else
                {
                    // A false result queues the same payload so that ProcessActionAsync can retry
                    // it as an Upload.
                    await _queueRepo.EnqueueAsync(EntityName, "Upload", entityKey, dto, ct);
                }
            }
            catch
            {
                // Any exception, cancellation included, also queues the upload.
                await _queueRepo.EnqueueAsync(EntityName, "Upload", entityKey, dto, ct);
            }
        }, ct);
    }
    /// <summary>
    /// Delete carries a null payload, because ProcessActionAsync needs only the entity key for it.
    /// </summary>
    public Task EnqueueOrDeleteAsync(string lessonUid, CancellationToken ct = default)
       => EnqueueActionAsync<object>("Delete", lessonUid, null, ct);
    /// <summary>
    /// Only Delete is mapped in the switch below; any other action gives false and is queued.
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
                    "Delete" => await _remoteApi.DeleteAsync(key, ct),
                    _ => false
                };
                // after Remote set success
                if (ok)
                {
                    // Only after a successful remote delete is the local row looked up by the
                    // lesson uid and stamped.
                    var localItem = await _localRepo.GetByUidAsync(key, ct);
                    if (localItem is not null)
                    {
                        if (action == "Delete")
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
    /// Any false result or exception from the remote call queues the action. An exception thrown by
    /// EnqueueAsync itself is not caught and reaches the caller.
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
