/*
 * Keeps user notes in step with the server. A local save is pushed at once when online and queued
 * otherwise, under EntityName with action "Save". ProcessActionAsync later replays those queue
 * entries. SyncFromRemoteAsync pulls changed notes for one lesson scope using a stored timestamp
 * watermark.
 */
using RenraVel.Helpers;
using RenraVel.Services.Remote;
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using Microsoft.Extensions.Logging;

namespace RenraVel.Services.Sync
{
    // 노트 동기화 조율자 (Orchestrator)
    public class UserNoteSyncService : IUserNoteSyncService
    {
        private readonly IUserNoteRepository _localRepo;
        private readonly IUserNoteApiClient _remoteApi;
        private readonly ISyncStateRepository<UserNote> _syncRepo;
        private readonly ISyncQueueRepository _queueRepo;
        private readonly ILogger<LessonSyncService> _logger;

        /// <summary>
        /// Used as the entity type of every queue entry written by EnqueueActionAsync.
        /// </summary>
        public string EntityName => "UserNote";

        public UserNoteSyncService(
            IUserNoteRepository localRepo,
            IUserNoteApiClient remoteRepo,
            ISyncStateRepository<UserNote> syncRepo,
            ISyncQueueRepository queueRepo,
            ILogger<LessonSyncService> logger)
        {
            _localRepo = localRepo;
            _remoteApi = remoteRepo;
            _syncRepo = syncRepo;
            _queueRepo = queueRepo;
            _logger = logger;
        }
        public async Task<bool> ProcessActionAsync(SyncQueue action, CancellationToken ct)
        {
            try
            {
                // A payload that does not deserialize gives false, the same as a failed push.
                var dto = action.GetPayload<UserNoteDto>();
                if (dto == null) return false;

                bool success = false;
                UserNote? localEntity = null;

                if (action.ActionType == "Save")
                {
                    // The server goes first: the local SyncedAt is stamped only after it accepts,
                    // and a missing local note still counts as success.
                    success = await _remoteApi.SaveAsync(dto, ct);
                    if (!success) return false; 
                                                
                    localEntity = await _localRepo.GetByUidAsync(action.EntityKey, ct);
                    if (localEntity != null)
                    {
                        localEntity.SyncedAt = DateTime.UtcNow;
                        await _localRepo.UpsertAsync(localEntity, ct);
                    }
                    return success;
                }
                else
                {
                    _logger.LogWarning("Unsupported action type: {Action}", action.ActionType);
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Any exception, cancellation included, is logged and reported as false.
                _logger.LogError(ex, "Error processing Lesson sync for {Uid}", action.QueueUid);
                return false;
            }
        }

        public async Task<int> SyncFromRemoteAsync(string? scopeKey = null, CancellationToken ct = default)
        {
            // The scope key must split into two parts with the lesson uid second; otherwise
            // nothing is fetched and 0 is returned.
            if (!SyncScopeHelper.TrySplit2(scopeKey, out _, out var lessonUid))
                return 0;

            // No stored watermark means DateTime.MinValue, so the first pull asks for every change
            // in the lesson; each full scope key keeps its own watermark.
            var since = (await _syncRepo.GetLastSyncedAtAsync(scopeKey, ct)) ?? DateTime.MinValue;

            var remoteList = await _remoteApi.GetChangedListAsync(lessonUid!, since, ct);

            if (remoteList is null || remoteList.Count == 0)
                return 0;

            await _localRepo.UpsertRangeAsync(remoteList, ct);

            // The watermark is the newest server UpdatedAt received, written after the upsert and
            // only when rows arrived. An empty pull leaves it unchanged, and a failed upsert throws
            // before it moves.
            var watermark = remoteList.Max(x => (DateTime?)x.UpdatedAt) ?? since;
            await _syncRepo.SetLastSyncedAtAsync(scopeKey, watermark, ct);
            return remoteList.Count;
        }

        public async Task<int> SyncFromRemoteAndNotifyAsync(
            string? scopeKey = null, 
            Action? onRemoteUpdated = null, 
            CancellationToken ct = default)
        {
            // Offline returns 0 before any request.
            if (!NetworkService.IsWebOnline)
                return 0;

            try
            {
                var changed = await SyncFromRemoteAsync(scopeKey, ct);

                // The callback runs on the main thread only when rows changed; an exception from
                // it is caught below like a sync error.
                if (changed > 0 && onRemoteUpdated is not null)
                    await MainThread.InvokeOnMainThreadAsync(onRemoteUpdated);

                return changed;
            }
            catch (Exception ex)
            {
                // Errors are logged and returned as 0, so callers cannot tell a failure from an
                // empty pull.
                _logger.LogError(ex,
                    "SyncFromRemoteInBackgroundAsync failed (scope={Scope})",
                    scopeKey ?? "__global__");
                return 0;
            }
        }

        /// <summary>
        /// Queues the payload for later replay when the remote call returns false or throws. If the
        /// enqueue inside the try throws, the catch enqueues once more, and an exception from that
        /// second enqueue propagates.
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
                var ok = await remoteCall();
                if (!ok)
                    await _queueRepo.EnqueueAsync(entityType, action, key, payload, ct);
            }
            catch
            {
                await _queueRepo.EnqueueAsync(entityType, action, key, payload, ct);
            }
        }
        private Task EnqueueActionAsync<TPayload>(string action, string key, TPayload payload, CancellationToken ct)
        {
            // Offline writes go straight to the queue without trying the server.
            if (!NetworkService.IsWebOnline)
                return _queueRepo.EnqueueAsync(EntityName, action, key, payload, ct);

            // Only reached online; the method is not async, so a payload that is not a UserNoteDto
            // throws InvalidCastException straight to the caller and nothing is queued.
            var dto = (UserNoteDto)(object)payload!;

            return TryRemoteOrEnqueueAsync(
                remoteCall: async () =>
                {
                    // Only "Save" reaches the server; any other action yields false and gets
                    // queued.
                    var ok = action switch
                    {
                        "Save" => await _remoteApi.SaveAsync(dto, ct),
                        _ => false
                    };

                    if (ok)
                    {
                        // If this local update throws after the server accepted, the helper still
                        // queues the write.
                        var ent = await _localRepo.GetByUidAsync(key, ct);
                        if (ent is not null)
                        {
                            if (action == "Save")
                            {
                                ent.UpdatedAt = DateTime.UtcNow;
                                ent.SyncedAt = DateTime.UtcNow;
                            }
                            await _localRepo.UpsertAsync(ent, ct);
                        }
                    }
                    return ok;
                },
                entityType: EntityName,
                action: action,
                key: key,
                payload: payload,
                ct: ct
            );
        }

        /// <summary>
        /// Public entry point: always a Save keyed by the note uid.
        /// </summary>
        public Task EnqueueOrSaveAsync(string noteUid, UserNoteDto dto, CancellationToken ct = default)
        {
            return EnqueueActionAsync("Save", noteUid, dto, ct);
        }
    }
}
