/*
 * Keeps learning books in step between the local store and the remote API in both directions.
 * Local edits go through the EnqueueOr… methods, which call the API at once when the web is online
 * and otherwise, or on failure, write a SyncQueue entry tagged with EntityName and an action
 * string. ProcessActionAsync later replays those entries, so its case labels must match the action
 * strings used when enqueueing. Pulls run through SyncFromRemoteAsync, which uses a per-scope
 * UpdatedAt cursor kept in the sync-state repository.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using RenraVel.Services.Remote;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Plugin.Maui.Audio;

namespace RenraVel.Services.Sync;

public class LearningBookSyncService : ILearningBookSyncService, IEntitySyncService, IEntitySyncUpload<LearningBookDto>
{
    private readonly ILearningBookRepository _localRepo;
    private readonly ILearningBookApiClient _remoteApi;
    private readonly ISyncStateRepository<LearningBook> _syncRepo;
    private readonly ISyncQueueRepository _queueRepo;
    private readonly ILogger<LessonSyncService> _logger;

    /// <summary>
    /// Stored as the entity type on every queued entry this service writes, so entries can be
    /// routed back to this service for replay.
    /// </summary>
    public string EntityName => "LearningBook";

    public LearningBookSyncService(
        ILearningBookRepository localRepo,
        ILearningBookApiClient remoteRepo,
        ISyncStateRepository<LearningBook> syncRepo,
        ISyncQueueRepository queueRepo,
        ILogger<LessonSyncService> logger)
    {
        _localRepo = localRepo;
        _remoteApi = remoteRepo;
        _syncRepo = syncRepo;
        _queueRepo = queueRepo;
        _logger = logger;
    }

    /// <summary>
    /// Pushes queued offline actions (AddBook/Rename/SetArchived/Delete) to the API.
    /// </summary>
    public async Task<bool> ProcessActionAsync(SyncQueue action, CancellationToken ct)
    {
        try
        {
            switch (action.ActionType)
            {
                case "AddBook":
                    // A missing or unreadable payload fails the entry without calling the API.
                    var dto = action.GetPayload<LearningBookDto>();
                    if (dto is null) return false;

                    bool success = await _remoteApi.AddBookAsync(dto, ct);
                    if (success)
                    {
                        // Stamp SyncedAt locally so the row is not considered dirty on future pushes.
                        var local = await _localRepo.GetByUidAsync(action.EntityKey, ct);
                        if (local is not null)
                        {
                            local.SyncedAt = DateTime.UtcNow;
                            await _localRepo.UpdateAsync(local, ct);
                        }
                    }
                    return success;

                case "Rename":
                    var dtoR = action.GetPayload<LearningBookDto>();
                    // Only the remote rename is done here; no local fields are stamped on replay.
                    return dtoR is not null && await _remoteApi.RenameAsync(dtoR, ct);

                case "SetArchived":
                    var dtoA = action.GetPayload<LearningBookArchivedDto>();
                    if (dtoA is null) return false;

                    bool okA = await _remoteApi.SetArchivedAsync(dtoA, ct);
                    if (okA)
                    {
                        // The local row is found by the payload's LBUid rather than the queue
                        // entry's key.
                        var localA = await _localRepo.GetByUidAsync(dtoA.LBUid, ct);
                        if (localA is not null)
                        {
                            localA.IsArchived = dtoA.IsArchived;
                            localA.UpdatedAt  = DateTime.UtcNow;
                            localA.SyncedAt   = DateTime.UtcNow;
                            await _localRepo.UpdateAsync(localA, ct);
                        }
                    }
                    return okA;

                case "Delete":
                    string lbUid = action.EntityKey;
                    var dtoD = action.GetPayload<LearningBookUidDto>();
                    bool okD = await _remoteApi.DeleteAsync(dtoD, ct);
                    if (okD)
                    {
                        var localD = await _localRepo.GetByUidAsync(lbUid, ct);
                        if (localD is not null)
                        {
                            // Both deletion flags are set on the local row after the remote delete
                            // succeeds.
                            localD.IsDeleted = true;
                            localD.IsToDelete = true;
                            localD.UpdatedAt = DateTime.UtcNow;
                            localD.SyncedAt = DateTime.UtcNow;
                            await _localRepo.UpdateAsync(localD, ct);
                        }
                    }
                    return okD;

                default:
                    // Action strings not handled here are logged and reported as unprocessed.
                    _logger.LogWarning("Unsupported action type: {Action}", action.ActionType);
                    return false;
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error processing Learning sync for {Uid}", action.QueueUid);
            return false;
        }
    }

    /// <summary>
    /// Fetches newly updated Learning Books from the API into local SQLite DB.
    /// </summary>
    public async Task<int> SyncFromRemoteAsync(string? scopeKey = null, CancellationToken ct = default)
    {
        // Retrieve cursor
        var since = await _syncRepo.GetLastSyncedAtAsync(scopeKey, ct) ?? DateTime.MinValue;

        // Request domain models
        var remoteList = await _remoteApi.GetChangedListAsync(since, ct);
        if (remoteList == null || remoteList.Count == 0)
            return 0;

        // Performance upsert in local db
        await _localRepo.UpsertRangeAsync(remoteList, ct);

        // Mark cursor at the newest server change actually received
        var cursor = remoteList.Max(b => (DateTime?)b.UpdatedAt) ?? since;
        // The cursor is written only after the upsert completes, so if the upsert throws, the same
        // records are requested again on the next pull.
        await _syncRepo.SetLastSyncedAtAsync(scopeKey, cursor, ct);

        return remoteList.Count;
    }

    public async Task<int> SyncFromRemoteAndNotifyAsync(
        string? scopeKey = null,
        Action? onRemoteUpdated = null,
        CancellationToken ct = default)
    {
        // When offline, nothing is fetched and 0 is returned without touching the cursor.
        if (!NetworkService.IsWebOnline)
            return 0;

        try
        {
            int changed = await SyncFromRemoteAsync(scopeKey, ct);

            // The callback runs on the UI thread only when at least one record arrived.
            if (changed > 0 && onRemoteUpdated is not null)
            {
                await MainThread.InvokeOnMainThreadAsync(onRemoteUpdated);
            }

            return changed;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "SyncFromRemoteInBackgroundAsync failed (scope={Scope})", scopeKey ?? "__global__");
            // Any failure, including one thrown by the callback, is logged and reported as 0
            // changed records.
            return 0;
        }
    }

    public Task EnqueueOrUploadAsync(string entityKey, LearningBookDto dto, CancellationToken ct = default)
    {
        // When offline, the AddBook entry is queued and the remote call is skipped.
        if (!NetworkService.IsWebOnline)
            return _queueRepo.EnqueueAsync(EntityName, "AddBook", entityKey, dto, ct: ct);

        // When online, the upload and any fallback enqueue run on a background thread. The
        // returned task completes once that work finishes.
        return Task.Run(async () =>
        {
            try
            {
                bool success = await _remoteApi.AddBookAsync(dto, ct);
                if (success)
                {
                    // Stamp SyncedAt locally so the upstream push loop does not re-transmit this row.
                    var local = await _localRepo.GetByUidAsync(entityKey, ct);
                    if (local is not null)
                    {
                        local.SyncedAt = DateTime.UtcNow;
                        await _localRepo.UpdateAsync(local, ct);
                    }
                }
                else
                {
                    // A false result from the API queues the same AddBook payload under the same
                    // key, so ProcessActionAsync can replay it later.
                    await _queueRepo.EnqueueAsync(EntityName, "AddBook", entityKey, dto, ct: ct);
                }
            }
            catch
            {
                // A thrown exception also falls back to the queue with the same action and key.
                await _queueRepo.EnqueueAsync(EntityName, "AddBook", entityKey, dto, ct: ct);
            }
        }, ct);
    }

    public Task EnqueueOrRenameAsync(string lbUid, LearningBookDto dto, CancellationToken ct = default)
    {
        return EnqueueActionAsync("Rename", lbUid, dto, ct);
    }

    public Task EnqueueOrSetArchivedAsync(string lbUid, bool isArchived, CancellationToken ct = default)
    {
        return EnqueueActionAsync("SetArchived", lbUid, new LearningBookArchivedDto(lbUid, isArchived), ct);
    }

    public Task EnqueueOrDeleteAsync(string lbUid, CancellationToken ct = default)
    {
        return EnqueueActionAsync("Delete", lbUid, new LearningBookUidDto(lbUid), ct);
    }

    /// <summary>
    /// Shared path for Rename, SetArchived and Delete; each public wrapper pairs its action string
    /// with the payload type that the casts below expect.
    /// </summary>
    private Task EnqueueActionAsync<TPayload>(string action, string key, TPayload payload, CancellationToken ct)
    {
        if (!NetworkService.IsWebOnline)
            return _queueRepo.EnqueueAsync(EntityName, action, key, payload, ct: ct);

        return TryRemoteOrEnqueueAsync(async () =>
        {
            // The payload is cast through object to the DTO type for its action. A mismatched type
            // throws InvalidCastException, and an unknown action yields false; both are handled by
            // TryRemoteOrEnqueueAsync, which queues the payload.
            bool success = action switch
            {
                // payload is the LearningBookDto itself — pass directly
                "Rename"      => await _remoteApi.RenameAsync((LearningBookDto)(object)payload!, ct),
                // payload is LearningBookArchivedDto
                "SetArchived" => await _remoteApi.SetArchivedAsync((LearningBookArchivedDto)(object)payload!, ct),
                // payload is LearningBookUidDto
                "Delete"      => await _remoteApi.DeleteAsync((LearningBookUidDto)(object)payload!, ct),
                _             => false
            };

            // Local fields are updated only after the remote call succeeds, so a queued change
            // leaves the local row's SyncedAt untouched.
            if (success)
            {
                var local = await _localRepo.GetByUidAsync(key, ct);
                if (local is not null)
                {
                    switch (action)
                    {
                        case "Rename":
                            local.UpdatedAt = DateTime.UtcNow;
                            local.SyncedAt = DateTime.UtcNow;
                            break;
                        case "SetArchived":
                            local.IsArchived = ((LearningBookArchivedDto)(object)payload!).IsArchived;
                            local.UpdatedAt = DateTime.UtcNow;
                            local.SyncedAt = DateTime.UtcNow;
                            break;
                        // On this path only IsDeleted is set on the local row, unlike the queued
                        // Delete replay.
                        case "Delete":
                            local.IsDeleted = true;
                            local.UpdatedAt = DateTime.UtcNow;
                            local.SyncedAt = DateTime.UtcNow;
                            break;
                    }
                    await _localRepo.UpdateAsync(local, ct);
                }
            }

            return success;
        }, EntityName, action, key, payload, ct);
    }

    /// <summary>
    /// Either outcome, a false result or any exception thrown by the remote call, leads to the
    /// payload being enqueued under the given entity type, action and key.
    /// </summary>
    private async Task TryRemoteOrEnqueueAsync<TPayload>(Func<Task<bool>> remoteCall, string entityType, string action, string key, TPayload payload, CancellationToken ct)
    {
        try
        {
            bool success = await remoteCall();
            if (!success)
                await _queueRepo.EnqueueAsync(entityType, action, key, payload, ct: ct);
        }
        catch
        {
            await _queueRepo.EnqueueAsync(entityType, action, key, payload, ct: ct);
        }
    }
}
