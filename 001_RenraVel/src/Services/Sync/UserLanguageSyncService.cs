/*
 * Keeps the user's language settings in step between the local store and a remote API. When the
 * device is online, outgoing changes go straight to the API. They fall back to the sync queue when
 * offline, when the call returns false, or when it throws, and ProcessActionAsync later replays
 * queued "Upsert" actions. Incoming changes are pulled from a per-scope watermark kept in the sync
 * state repository and written to the local repository. The watermark then moves to the newest
 * UpdatedAt received.
 */
using RenraVel.Models;
using RenraVel.Services.Remote;
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using Microsoft.Extensions.Logging;

namespace RenraVel.Services.Sync;

public class UserLanguageSyncService : IUserLanguageSyncService
{
    private readonly IUserLanguageApiClient _remoteApi;
    private readonly IUserLanguageRepository _localRepo;
    private readonly ISyncStateRepository<UserLanguage> _syncRepo;
    private readonly ISyncQueueRepository _queueRepo;
    private readonly ILogger<UserLanguageSyncService> _logger;
    private string? _currentUser;
    /// <summary>
    /// Used as the entity type on every queued action, so queue entries written here are matched by
    /// this name.
    /// </summary>
    public string EntityName => "UserLanguage";
    public UserLanguageSyncService(
        IUserLanguageApiClient api,
        IUserLanguageRepository localRepo,
        ISyncStateRepository<UserLanguage> syncRepo,
        ISyncQueueRepository queueRepo,
        ILogger<UserLanguageSyncService> logger)
    {
        _remoteApi = api;
        _localRepo = localRepo;
        _syncRepo = syncRepo;
        _queueRepo = queueRepo;
        _logger = logger;
        _currentUser = UserSession.Instance.UserId;
    }
    private static UserLanguageDto MapToDto(UserLanguage e) =>
        new(
           e.Uid,
           e.Language,
           e.IsTarget,
            e.IsNative,
            e.IsGood,
            e.IsActive,
            e.IsToDelete,
            e.UpdatedAt);

    /// <summary>
    /// SyncedAt is set from the local clock at mapping time, while UpdatedAt keeps the value from
    /// the DTO.
    /// </summary>
    private static UserLanguage MapToEntity(string userId, UserLanguageDto d) =>
        new()
        {
            Uid = d.Uid,
            UserId = userId,
            Language = d.Language,
            IsTarget = d.IsTarget,
            IsNative = d.IsNative,
            IsGood = d.IsGood,
            IsActive = d.IsActive,
            IsToDelete = d.IsToDelete,
            UpdatedAt = d.UpdatedAt,
            SyncedAt = DateTime.UtcNow
        };
    public async Task<bool> ProcessActionAsync(SyncQueue action, CancellationToken ct)
    {
        try
        {
            var dto = action.GetPayload<UserLanguageDto>();
            // A payload that deserializes to null is reported as a failure instead of being sent.
            if (dto is null) return false;

            bool success = false;
            UserLanguage? local = null;

            switch (action.ActionType)
            {
                case "Upsert":

                    success = await _remoteApi.UpsertAsync(dto!, ct);
                    // On a false result nothing local is touched, and false goes back to the
                    // caller processing the queue.
                    if (!success) return false;
                    local = await _localRepo.GetByUidAsync(action.EntityKey, ct);
                    if (local is not null)
                    {
                        // Only SyncedAt is stamped here; UpdatedAt keeps its local value. If the
                        // row no longer exists locally, the remote success still counts.
                        local.SyncedAt = DateTime.UtcNow;
                        await _localRepo.UpsertAsync(local, ct);
                    }
                    return success;

                // Only "Upsert" is handled. Any other action type is logged and reported as
                // failed.
                default:
                    _logger.LogWarning("Unsupported action type: {Action}", action.ActionType);
                    return false;

            }
        }
        catch (Exception ex)
        {
            // Any exception, including cancellation, is logged and turned into a false result.
            _logger.LogError(ex, "Error processing Lesson sync for {Uid}", action.QueueUid);
            return false;
        }
    }


    public async Task<int> SyncFromRemoteAsync(
        string? scopeKey = null,
        CancellationToken ct = default)
    {
        // With no watermark stored for the scope, MinValue asks the API for the full list.
        DateTime since = (await _syncRepo.GetLastSyncedAtAsync(scopeKey, ct)) ?? DateTime.MinValue;

        List<UserLanguage> remoteList = await _remoteApi.GetChangedListAsync(since, ct);

        // An empty result leaves the watermark unchanged.
        if (remoteList is null || remoteList.Count == 0)
            return 0;

        // The mark is the newest UpdatedAt received, read before the upsert, not this device's
        // clock: the server keeps each device's own UpdatedAt.
        DateTime mark = remoteList.Max(x => x.UpdatedAt);

        await _localRepo.UpsertRangeAsync(remoteList, ct);

        // The watermark is written after the upsert, so if the upsert throws, the same range is
        // fetched again next time.
        await _syncRepo.SetLastSyncedAtAsync(scopeKey, mark, ct);

        return remoteList.Count;
    }
    public async Task<int> SyncFromRemoteAndNotifyAsync(
        string? scopeKey = null,
        Action? onRemoteUpdated = null,
        CancellationToken ct = default)
    {
        // When offline, the method returns 0 without calling the API or the callback.
        if (!NetworkService.IsWebOnline)
            return 0;

        int changed = 0;

        try
        {

            changed = await SyncFromRemoteAsync(scopeKey, ct);
            // The callback runs on the main thread after every successful pull, even when zero
            // rows changed.
            if (onRemoteUpdated is not null)
                await MainThread.InvokeOnMainThreadAsync(onRemoteUpdated);
            return changed;
        }
        catch (Exception ex)
        {
            // If the pull throws, changed is still 0 and that is returned. If only the callback
            // throws, the count already pulled is returned.
            _logger.LogError(ex,
                "SyncFromRemoteInBackgroundAsync failed (scope={Scope})",
                scopeKey ?? "__global__");
        }
        return changed;
    }
    public Task EnqueueUpsertAsync(string uid, UserLanguageDto dto, CancellationToken ct = default)
        => EnqueueActionAsync("Upsert", uid, dto, ct);

    private Task EnqueueActionAsync<TPayload>(string action, string key, TPayload payload, CancellationToken ct)
    {
        if (!NetworkService.IsWebOnline)
            return _queueRepo.EnqueueAsync(EntityName, action, key, payload, ct);


        // Precondition: when online, the payload must be a UserLanguageDto. The cast happens
        // before any remote call.
        var dto = (UserLanguageDto)(object)payload!;

        return TryRemoteOrEnqueueAsync(
            remoteCall: async () =>
            {
                // Only "Upsert" maps to an API call. Any other action yields false and is then
                // queued by TryRemoteOrEnqueueAsync.
                bool ok = action switch
                {
                    "Upsert" => await _remoteApi.UpsertAsync(dto, ct),


                    _ => false
                };

                if (ok)
                {
                    var local = await _localRepo.GetByUidAsync(key, ct);
                    if (local is not null)
                    {
                        if (action == "Upsert")
                        {
                            // After a successful direct upload, both UpdatedAt and SyncedAt are
                            // set to now. The replay path in ProcessActionAsync stamps only
                            // SyncedAt.
                            local.UpdatedAt = DateTime.UtcNow;
                            local.SyncedAt = DateTime.UtcNow;
                        }

                        await _localRepo.UpsertAsync(local, ct);
                    }
                }
                return ok;
            },
            entityType: EntityName,
            action: action,
            key: key,
            payload: payload!,
            ct: ct
        );
    }
    private async Task TryRemoteOrEnqueueAsync<TPayload>(
    Func<Task<bool>> remoteCall,
    string entityType,
    string action,
    string key,
    TPayload payload,
    CancellationToken ct)
    {
        // A false result and any exception, including cancellation, both lead to the same enqueue
        // call, so ProcessActionAsync retries the action later.
        try
        {
            bool ok = await remoteCall();
            if (!ok)
            {
                await _queueRepo.EnqueueAsync(entityType, action, key, payload, ct);
            }
        }
        catch
        {
            await _queueRepo.EnqueueAsync(entityType, action, key, payload, ct);
        }
    }

}
