/*
 * Keeps the user's lesson-library links in step with a remote API. Link and unlink requests are
 * sent directly when online. They are queued under the key "UserId|LessonUid" when offline or when
 * the call fails. ProcessActionAsync replays queued "Link" and "Unlink" actions and mirrors the
 * result locally, recording an unlink by setting IsToDelete instead of removing the row. Pulling
 * remote changes first syncs the lessons of each link not marked for deletion, then stores the
 * links and moves the per-user watermark forward.
 */
using RenraVel.Models;
using RenraVel.Services.Remote;
using Zalrator.Contracts.Extensions;
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using Microsoft.Extensions.Logging;

namespace RenraVel.Services.Sync;

public sealed class UserLessonLinkSyncService : IUserLessonLinkSyncService
{
    /// <summary>
    /// Used as the entity type on every queued action of this service.
    /// </summary>
    public string EntityName => "UserLessonLink";

    private readonly IUserLessonLinkRepository _localRepo;
    private readonly IUserLessonLinkApiClient _remoteApi;
    private readonly ISyncQueueRepository _queue;
    private readonly ISyncStateRepository<UserLessonLink> _sync;

    private readonly ILogger<UserLessonLinkSyncService> _log;
    private readonly ILessonSyncService _lessonSync;
    public UserLessonLinkSyncService(
        IUserLessonLinkRepository localRepo,
        IUserLessonLinkApiClient remoteApi,
        ISyncQueueRepository queue,
        ISyncStateRepository<UserLessonLink> sync,
        ILogger<UserLessonLinkSyncService> log,
        ILessonSyncService lessonSync)
    {
        _localRepo = localRepo;
        _remoteApi = remoteApi;
        _queue = queue;
        _sync = sync;
        _log = log;
        _lessonSync = lessonSync;
    }

    public async Task<bool> ProcessActionAsync(SyncQueue action, CancellationToken ct = default)
    {
        try
        {
            var dto = action.GetPayload<UserLessonLinkDto>();
            if (dto is null) return false;

            // Any action type other than "Link" or "Unlink" yields false without a remote call.
            bool ok = action.ActionType switch
            {
                "Link" => await _remoteApi.AddToMyLibraryAsync(dto, ct),
                "Unlink" => await _remoteApi.RemoveLessonLinkAsync(dto, ct),
                _ => false
            };

            if (!ok) return false;

            if (action.ActionType == "Link")
            {
                var now = DateTime.UtcNow;
                // A replayed link is stored as active, with UpdatedAt and SyncedAt set to the same
                // instant.
                var entity = dto.ToClass();
                entity.IsToDelete = false;
                entity.UpdatedAt = now;
                entity.SyncedAt = now;

                await _localRepo.UpsertAsync(entity, ct);
            }
            else if (action.ActionType == "Unlink")
            {
                // If no local row exists for this user and lesson, the unlink succeeds remotely
                // and nothing changes locally.
                var local = await _localRepo.GetAsync(dto.UserId, dto.LessonUid, ct);
                if (local is not null)
                {
                    local.IsToDelete = true;
                    local.UpdatedAt = DateTime.UtcNow;
                    local.SyncedAt = DateTime.UtcNow;

                    await _localRepo.UpdateAsync(local, ct);
                }
            }

            return true;
        }
        catch (Exception ex)
        {
            _log.LogError(ex, "UserLessonLink ProcessAction failed: {Action}", action.ActionType);
            return false;
        }
    }

    public async Task<int> SyncFromRemoteAsync(string userId, CancellationToken ct = default)
    {
        // The watermark is stored per user id. With none stored, MinValue fetches all changes.
        DateTime since = (await _sync.GetLastSyncedAtAsync(userId, ct)) ?? DateTime.MinValue;

        var changed = await _remoteApi.GetChangedListAsync(since, ct);

        if (changed.Count == 0) return 0;
        // Links marked for deletion are skipped, and a repeated lesson uid is synced once. For
        // example, links to A, A and a deleted B sync only lesson A.
        var lessonUids = changed
            .Where(x => !x.IsToDelete)
            .Select(x => x.LessonUid)
            .Distinct()
            .ToList();

        foreach (var luid in lessonUids)
        {
            // The scope key combines the session's user id, not the userId argument, with the
            // lesson uid, joined by "|".
            await _lessonSync.SyncFromRemoteAndNotifyAsync(
            UserSession.Instance.UserId + "|" + luid, null, ct);
        }
        // Links are stored only after their lessons have been pulled. If a lesson sync throws, the
        // links are not stored and the watermark does not move.
        await _localRepo.UpsertRangeAsync(changed, ct);
        // The nullable cast makes Max return null on an empty list instead of throwing, which
        // falls back to since. The count check above already returns in that case.
        DateTime mark = changed.Max(x => (DateTime?)x.UpdatedAt) ?? since;
        await _sync.SetLastSyncedAtAsync(userId, mark, ct);
        return changed.Count;
    }
    public async Task<int> SyncFromRemoteAndNotifyAsync(
    string? scopeKey = null,
    Action? onUpdated = null,
    CancellationToken ct = default)
    {
        if (!NetworkService.IsWebOnline) return 0;

        // Exceptions from the pull are not caught here; they reach the caller.
        int changed = await SyncFromRemoteAsync(scopeKey, ct);
        // The callback runs on the main thread only when at least one link changed.
        if (changed > 0 && onUpdated is not null)
            await MainThread.InvokeOnMainThreadAsync(onUpdated);

        return changed;
    }

    public Task EnqueueOrUploadLinkAsync(UserLessonLinkDto dto, CancellationToken ct = default)
        => InvokeOrEnqueueAsync("Link", dto,
            remoteCall: () => _remoteApi.AddToMyLibraryAsync(dto, ct),
            applyLocalOnSuccess: async () =>
            {
                // Stores the entity exactly as mapped from the DTO, without the IsToDelete and
                // timestamp values that the replay path sets.
                var entity = dto.ToClass();
                await _localRepo.UpsertAsync(entity, ct);
            },
            ct);

    public Task EnqueueOrUploadUnlinkAsync(UserLessonLinkDto dto, CancellationToken ct = default)
        => InvokeOrEnqueueAsync("Unlink", dto,
            remoteCall: () => _remoteApi.RemoveLessonLinkAsync(dto, ct),
            applyLocalOnSuccess: async () =>
            {
                var local = await _localRepo.GetAsync(dto.UserId, dto.LessonUid, ct);
                if (local is not null)
                {
                    local.IsToDelete = true;
                    local.UpdatedAt = DateTime.UtcNow;
                    local.SyncedAt = DateTime.UtcNow;
                    await _localRepo.UpdateAsync(local, ct);
                }
            },
            ct);

    private async Task InvokeOrEnqueueAsync(
        string action,
        UserLessonLinkDto dto,
        Func<Task<bool>> remoteCall,
        Func<Task> applyLocalOnSuccess,
        CancellationToken ct)
    {
        // When offline, the action is queued without trying the API.
        if (!NetworkService.IsWebOnline)
        {
            await _queue.EnqueueAsync(
                entityType: EntityName,
                actionType: action,
                entityKey: $"{dto.UserId}|{dto.LessonUid}",
                payload: dto,
                ct: ct);
            return;
        }

        // If the remote call succeeds but applyLocalOnSuccess throws, the catch below still queues
        // the action, so it is sent again on replay.
        try
        {
            bool ok = await remoteCall();
            if (ok)
            {
                await applyLocalOnSuccess();
            }
            else
            {
                await _queue.EnqueueAsync(
                    entityType: EntityName,
                    actionType: action,
                    entityKey: $"{dto.UserId}|{dto.LessonUid}",
                    payload: dto,
                    ct: ct);
            }
        }
        catch
        {
            await _queue.EnqueueAsync(
                entityType: EntityName,
                actionType: action,
                entityKey: $"{dto.UserId}|{dto.LessonUid}",
                payload: dto,
                ct: ct);
        }
    }
}
