/*
 * Synchronises friend links between the local store and the remote API in both directions. While
 * online, the EnqueueOr methods call the API at once and fall back to the sync queue on a false
 * result or an exception; while offline they enqueue directly. ProcessActionAsync later replays
 * queued items by their ActionType string. SyncFromRemoteAsync pulls links changed since a
 * per-user watermark, stores friend profiles for links not yet held locally, and writes newer
 * server versions over local ones. Action names written to the queue must match the cases in
 * ProcessActionAsync for replay to succeed.
 */
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using RenraVel.Models;
using RenraVel.Services.Remote;
using RenraVel.Services.Sync;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Extensions.Logging;
using System.Linq;

namespace RenraVel.Services;

public sealed class FriendSyncService : IFriendSyncService, IEntitySyncService, IEntitySyncUpload<FriendLinkDto>
{
    private readonly IFriendLinkRepository _localRepo;
    private readonly IFriendLinkApiClient  _remoteApi;
    private readonly IFriendRepository     _friendRepo;
    private readonly ISyncStateRepository<FriendLink> _syncRepo;
    private readonly ISyncQueueRepository  _queueRepo;
    private readonly ILogger<FriendSyncService> _logger;

    /// <summary>
    /// Used as the entity type for every queue entry this service writes.
    /// </summary>
    public string EntityName => "FriendLink";

    public FriendSyncService(
        IFriendLinkRepository local,
        IFriendLinkApiClient  remote,
        IFriendRepository     friendRepo,
        ISyncStateRepository<FriendLink> syncState,
        ISyncQueueRepository  queue,
        ILogger<FriendSyncService> logger)
    {
        _localRepo = local;
        _remoteApi = remote;
        _friendRepo = friendRepo;
        _syncRepo     = syncState;
        _queueRepo    = queue;
        _logger       = logger;
    }

    /// <summary>
    /// Returns the API result; a null payload, an unknown action or any caught exception yields
    /// false, and exceptions are logged instead of rethrown.
    /// </summary>
    public async Task<bool> ProcessActionAsync(SyncQueue action, CancellationToken ct = default)
    {
        try
        {
            switch (action.ActionType)
            {
                case "SendRequest":
                {
                    // A queued SendRequest carries the whole link DTO, while the other actions
                    // read a LinkUidPayload holding only the link uid.
                    var dto = action.GetPayload<FriendLinkDto>();
                    if (dto == null) { return false; }
                    var ok = await _remoteApi.SendRequestAsync(dto, ct);
                    if (ok)
                    {
                        // The local copy is stamped only after the server accepts; a link missing
                        // locally is skipped without error.
                        var local = await _localRepo.GetByUidAsync(dto.LinkUid, ct);
                        if (local != null)
                        {
                            local.SyncedAt = DateTime.UtcNow;
                            local.UpdatedAt = DateTime.UtcNow;
                            await _localRepo.UpsertAsync(local, ct);
                        }
                    }
                    return ok;
                }

                case "Accept":
                case "Reject":
                case "Cancel":
                case "Remove":
                case "RemoveFriend":
                case "Block":
                case "Unblock":
                {
                    var payload = action.GetPayload<LinkUidPayload>();
                    if (payload is null || string.IsNullOrWhiteSpace(payload.LinkUid)) { return false; }
                    // Remove and RemoveFriend both call RemoveFriendAsync, so queue entries
                    // written under either name replay the same way.
                    var ok = action.ActionType switch
                    {
                        "Accept" => await _remoteApi.AcceptAsync(payload.LinkUid, ct),
                        "Reject" => await _remoteApi.RejectAsync(payload.LinkUid, ct),
                        "Cancel" => await _remoteApi.CancelAsync(payload.LinkUid, ct),
                        "Remove" or "RemoveFriend" => await _remoteApi.RemoveFriendAsync(payload.LinkUid, ct),
                        "Block" => await _remoteApi.BlockAsync(payload.LinkUid, ct),
                        "Unblock" => await _remoteApi.UnblockAsync(payload.LinkUid, ct),
                        _ => false
                    };
                    if (ok)
                    {
                        var local = await _localRepo.GetByUidAsync(payload.LinkUid, ct);
                        if (local != null)
                        {
                            var now = DateTime.UtcNow;
                            // After a replay succeeds, the local row follows the server: Accept
                            // and Unblock set Accepted, Block sets Blocked with a timestamp, and
                            // Reject, Cancel and both remove actions delete the row.
                            switch (action.ActionType)
                            {
                                case "Accept":
                                    local.Status = FriendStatus.Accepted;
                                    local.RespondedAt = now;
                                    local.UpdatedAt = now; local.SyncedAt = now;
                                    await _localRepo.UpsertAsync(local, ct);
                                    break;
                                case "Reject":
                                case "Cancel":
                                case "Remove":
                                case "RemoveFriend":
                                    await _localRepo.DeleteAsync(payload.LinkUid, ct);
                                    break;
                                case "Block":
                                    local.Status = FriendStatus.Blocked;
                                    local.BlockedAt = now;
                                    local.UpdatedAt = now; local.SyncedAt = now;
                                    await _localRepo.UpsertAsync(local, ct);
                                    break;
                                case "Unblock":
                                    local.Status = FriendStatus.Accepted;
                                    local.BlockedAt = null;
                                    local.UpdatedAt = now; local.SyncedAt = now;
                                    await _localRepo.UpsertAsync(local, ct);
                                    break;
                            }
                        }
                    }
                    return ok;
                }

                default:
                    _logger.LogWarning("Unknown FriendLink action: {Action}", action.ActionType);
                    return false;
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "FriendLink ProcessAction failed: {Action} {Key}", action.ActionType, action.EntityKey);
            return false;
        }
    }

    public async Task<int> SyncFromRemoteAsync(string? scopeKey = null, CancellationToken ct = default)
    {
        // A non-blank scopeKey selects whose watermark is read and written; otherwise the
        // signed-in user's is used. The API call itself takes no user id.
        var userId = !string.IsNullOrWhiteSpace(scopeKey) ? scopeKey! : UserSession.Instance.UserId;
        // With no stored watermark, DateTime.MinValue is sent as the lower bound.
        var lastSync = await _syncRepo.GetLastSyncedAtAsync(userId, ct) ?? DateTime.MinValue;

        var remoteList = await _remoteApi.GetChangedListAsync(lastSync, ct);
        // An empty result returns before the watermark is written, so it stays as it was.
        if (remoteList == null || remoteList.Count == 0) { return 0; }

        foreach (var remote in remoteList)
        {
            // Deletions call DeleteAsync by uid without first looking up the local row.
            if (remote.IsToDelete)
            {
                await _localRepo.DeleteAsync(remote.LinkUid, ct);
                continue;
            }
            // Links are matched by the requester and addressee pair rather than by uid, so a local
            // row for the same pair is updated instead of duplicated.
            var local = await _localRepo.GetLinkAsync(remote.RequesterUserId, remote.AddresseeUserId, ct);
            if (local == null)
            {
                // Both users' profiles are stored before the link is added; a missing summary
                // skips that profile, but the link is still added.
                var friend = await GetFriendRemoteAsync(remote.AddresseeUserId);
                if (friend != null)
                {
                    await _friendRepo.UpsertFriendAsync(friend);
                }

                friend = await GetFriendRemoteAsync(remote.RequesterUserId);
                if (friend != null)
                {
                    await _friendRepo.UpsertFriendAsync(friend);
                }

                await _localRepo.AddAsync(remote, ct);
            }
            else if (remote.UpdatedAt > local.UpdatedAt)
            {
                // Last-writer-wins on UpdatedAt: a server copy no newer than the local one is
                // ignored. SyncedAt keeps its value when set and takes the server time only when
                // null, e.g. a local SyncedAt of null and a remote UpdatedAt of T gives SyncedAt
                // T.
                var restoreRemoteTime = local.SyncedAt ?? remote.UpdatedAt;
                local.Status      = remote.Status;
                local.RequestedAt = remote.RequestedAt;
                local.RespondedAt = remote.RespondedAt;
                local.BlockedAt   = remote.BlockedAt;
                local.BlockedByUserId = remote.BlockedByUserId;
                local.UpdatedAt   = remote.UpdatedAt;
                // A newer server copy clears any local delete mark.
                local.IsToDelete  = false;
                local.SyncedAt    = restoreRemoteTime;
                await _localRepo.UpdateAsync(local, ct);
            }
        }

        // The watermark is the latest server UpdatedAt in the fetched list, not the device clock;
        // it is written only when the loop finishes without throwing.
        await _syncRepo.SetLastSyncedAtAsync(userId, remoteList.Max(r => r.UpdatedAt), ct);
        // The count includes deleted and unchanged entries, not just rows written.
        return remoteList.Count;
    }

    private async Task<Friend?> GetFriendRemoteAsync(string targetUserId)
    {
        // Uses CancellationToken.None, so cancelling the sync does not stop profile lookups.
        var summary = await _remoteApi.GetFriendSummaryAsync(targetUserId, CancellationToken.None);
        if (summary == null) { return null; }

        return new Friend
        {
            UserId = summary.FriendUserId,
            DisplayName = summary.FriendName,
            Email = summary.FriendEmail,
            TimeZoneId = summary.TimeZoneId,
        };
    }


    /// <summary>
    /// Skips the network entirely while offline, and catches every exception so background callers
    /// receive 0 instead of a fault.
    /// </summary>
    public async Task<int> SyncFromRemoteAndNotifyAsync(
        string? scopeKey = null,
        Action? onRemoteUpdated = null,
        CancellationToken ct = default)
    {
        if (!NetworkService.IsWebOnline) { return 0; }
        try
        {
            var changed = await SyncFromRemoteAsync(scopeKey, ct);
            if (changed > 0 && onRemoteUpdated != null)
            {
                // The callback runs on the UI thread, and only when at least one remote entry was
                // processed.
                await MainThread.InvokeOnMainThreadAsync(onRemoteUpdated);
            }
            return changed;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "FriendLink background sync failed (scope={Scope})", scopeKey ?? "__current_user__");
            return 0;
        }
    }

    /// <summary>
    /// Offline, the request is queued and the returned task completes with the enqueue. Online, the
    /// send runs on a thread-pool task that re-queues on failure or exception, and awaiting it
    /// waits for that attempt.
    /// </summary>
    public Task EnqueueOrUploadAsync(string entityKey, FriendLinkDto dto, CancellationToken ct = default)
    {
        if (!NetworkService.IsWebOnline)
        {
            return _queueRepo.EnqueueAsync(EntityName, "SendRequest", entityKey, dto, ct);
        }
        return Task.Run(async () =>
        {
            try
            {
                var ok = await _remoteApi.SendRequestAsync(dto, ct);
                if (ok)
                {
                    var local = await _localRepo.GetByUidAsync(entityKey, ct);
                    if (local != null) 
                    { 
                        // Only SyncedAt is stamped here, unlike the replay path, which also sets
                        // UpdatedAt.
                        local.SyncedAt = DateTime.UtcNow; 
                        await _localRepo.UpdateAsync(local, ct);
                    }
                }
                else
                {
                    await _queueRepo.EnqueueAsync(EntityName, "SendRequest", entityKey, dto, ct);
                }
            }
            catch
            {
                // The bare catch re-queues on any exception, including cancellation.
                await _queueRepo.EnqueueAsync(EntityName, "SendRequest", entityKey, dto, ct);
            }
        }, ct);
    }
    /// <summary>
    /// Each wrapper uses the link uid as both key and payload, under the action name that
    /// ProcessActionAsync replays.
    /// </summary>
    public Task EnqueueOrAcceptAsync(string linkUid, CancellationToken ct = default)
        => EnqueueActionAsync("Accept", linkUid, new FriendLinkUidDto(linkUid), ct);

    public Task EnqueueOrRejectAsync(string linkUid, CancellationToken ct = default)
        => EnqueueActionAsync("Reject", linkUid, new FriendLinkUidDto(linkUid), ct);

    public Task EnqueueOrRemoveFriendAsync(string linkUid, CancellationToken ct = default)
        => EnqueueActionAsync("RemoveFriend", linkUid, new FriendLinkUidDto(linkUid), ct);

    public Task EnqueueOrCancelAsync(string linkUid, CancellationToken ct = default)
        => EnqueueActionAsync("Cancel", linkUid, new FriendLinkUidDto(linkUid), ct);

    public Task EnqueueOrBlockAsync(string linkUid, CancellationToken ct = default)
        => EnqueueActionAsync("Block", linkUid, new FriendLinkUidDto(linkUid), ct);

    public Task EnqueueOrUnblockAsync(string linkUid, CancellationToken ct = default)
        => EnqueueActionAsync("Unblock", linkUid, new FriendLinkUidDto(linkUid), ct);

    /// <summary>
    /// Online calls go through TryRemoteOrEnqueueAsync, which queues the same action and payload if
    /// the call returns false or throws.
    /// </summary>
    private Task EnqueueActionAsync<TPayload>(string action, string key, TPayload payload, CancellationToken ct)
    {
        if (!NetworkService.IsWebOnline)
        {
            return _queueRepo.EnqueueAsync(EntityName, action, key, payload, ct);
        }
        return TryRemoteOrEnqueueAsync(async () =>
        {
            var ok = action switch
            {
                "Accept"       => await _remoteApi.AcceptAsync(key, ct),
                "Reject"       => await _remoteApi.RejectAsync(key, ct),
                "RemoveFriend" => await _remoteApi.RemoveFriendAsync(key, ct),
                "Cancel"       => await _remoteApi.CancelAsync(key, ct),
                "Block"        => await _remoteApi.BlockAsync(key, ct),
                "Unblock"      => await _remoteApi.UnblockAsync(key, ct),
                _              => false
            };
            if (ok)
            {
                var local = await _localRepo.GetByUidAsync(key, ct);
                if (local != null)
                {
                    // On success the row is kept and only its status changes: Reject, RemoveFriend
                    // and Cancel set Cancelled, and Unblock sets None.
                    switch (action)
                    {
                        case "Accept":        local.Status = FriendStatus.Accepted;  break;
                        case "Reject":
                        case "RemoveFriend":
                        case "Cancel":        local.Status = FriendStatus.Cancelled; break;
                        case "Block":         local.Status = FriendStatus.Blocked;   break;
                        case "Unblock":       local.Status = FriendStatus.None;      break;
                    }
                    local.UpdatedAt = DateTime.UtcNow;
                    local.SyncedAt  = DateTime.UtcNow;
                    await _localRepo.UpdateAsync(local, ct);
                }
            }
            return ok;
        }, EntityName, action, key, payload, ct);
    }

    /// <summary>
    /// Queues the action when remoteCall reports false or throws; nothing is rethrown, but an
    /// exception from EnqueueAsync inside the catch propagates to the caller.
    /// </summary>
    private async Task TryRemoteOrEnqueueAsync<TPayload>(
        Func<Task<bool>> remoteCall,
        string entityType, string action, string key, TPayload payload,
        CancellationToken ct)
    {
        try
        {
            var ok = await remoteCall();
            if (!ok) { await _queueRepo.EnqueueAsync(entityType, action, key, payload, ct); }
        }
        catch { await _queueRepo.EnqueueAsync(entityType, action, key, payload, ct); }
    }
}
