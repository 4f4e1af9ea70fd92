using System;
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

/// <summary>
/// Pulls flashcard review history from the server into the local database. Pushes are never queued
/// for this entity, so only the pull path does work.
/// </summary>
public sealed class FlashcardHistorySyncService : IFlashcardHistorySyncService, IEntitySyncService
{
    private readonly IFlashcardHistoryRepository _localRepo;
    private readonly IFlashcardHistoryApiClient _remoteApi;
    private readonly ISyncStateRepository<FlashcardHistory> _syncRepo;
    private readonly ISyncQueueRepository _queueRepo;
    private readonly Microsoft.Extensions.Logging.ILogger<FlashcardHistorySyncService> _logger;

    public string EntityName => "FlashcardHistory";

    public FlashcardHistorySyncService(
        IFlashcardHistoryRepository localRepo,
        IFlashcardHistoryApiClient remoteRepo,
        ISyncStateRepository<FlashcardHistory> syncRepo,
        ISyncQueueRepository queueRepo,
        Microsoft.Extensions.Logging.ILogger<FlashcardHistorySyncService> logger)
    {
        _localRepo = localRepo;
        _remoteApi = remoteRepo;
        _syncRepo = syncRepo;
        _queueRepo = queueRepo;
        _logger = logger;
    }

    /// <summary>
    /// Flashcard history has no queued remote actions; nothing is processed.
    /// </summary>
    public async Task<bool> ProcessActionAsync(SyncQueue action, CancellationToken ct = default)
    {
        return false;
    }

    /// <summary>
    /// Fetches newly updated history logs from the Contracts API.
    /// </summary>
    public async Task<int> SyncFromRemoteAsync(string scopeKey, CancellationToken ct = default)
    {
        // Retrieve cursor for incremental sync (MinValue when never synced)
        var since = await _syncRepo.GetLastSyncedAtAsync(scopeKey, ct) ?? DateTime.MinValue;

        // Request records changed since the cursor
        var remoteList = await _remoteApi.GetChangedListAsync(since, ct);
        // An empty or null result returns before the cursor moves, so the next pull asks again
        // from the same point.
        if (remoteList == null || remoteList.Count == 0)
            return 0;

        // The cursor for the next pull is the newest UpdatedAt received, read before the upsert.
        var cursor = remoteList.Max(x => x.UpdatedAt);

        // Upsert into the local database
        await _localRepo.UpsertRangeAsync(remoteList, ct);

        // Advance the cursor for the next pull
        await _syncRepo.SetLastSyncedAtAsync(scopeKey, cursor, ct);

        // This is the number of records received from the server, not the number of local rows
        // that actually changed.
        return remoteList.Count;
    }

    public async Task<int> SyncFromRemoteAndNotifyAsync(
        string scopeKey,
        Action? onRemoteUpdated = null,
        CancellationToken ct = default)
    {
        // When offline this returns 0 without calling the server or touching the cursor.
        if (!NetworkService.IsWebOnline)
            return 0;

        int changed = 0;
        try
        {
            // The callback runs only when something arrived, and it runs on the main thread so it
            // can touch UI state.
            changed = await SyncFromRemoteAsync(scopeKey, ct);
            if (changed > 0 && onRemoteUpdated is not null)
            {
                await MainThread.InvokeOnMainThreadAsync(onRemoteUpdated);
            }
        }
        catch (Exception ex)
        {
            // Errors are logged and swallowed. If the callback throws after the pull succeeded,
            // the data and cursor are already saved and the count is still returned.
            _logger.LogError(ex, "FlashcardHistory background sync failed: {scopeKey}", scopeKey);
        }

        return changed;
    }

    // Runs a remote call and enqueues the payload when it fails or returns false.
    private async Task TryRemoteOrEnqueueAsync<TPayload>(Func<Task<bool>> remoteCall, string entityType, string action, string key, TPayload payload, CancellationToken ct)
    {
        // Both a false result and an exception queue the same payload for a later retry. An
        // exception thrown by the enqueue itself is not caught here.
        try
        {
            bool success = await remoteCall();
            if (!success)
                await _queueRepo.EnqueueAsync(entityType, action, key, payload, ct: ct);
        }
        catch
        {
            // Any timeout/network error falls back to the queue
            await _queueRepo.EnqueueAsync(entityType, action, key, payload, ct: ct);
        }
    }
}
