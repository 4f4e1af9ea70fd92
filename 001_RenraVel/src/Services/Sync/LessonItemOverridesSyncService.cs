/*
 * Synchronises a user's per-item overrides (target chunks, native text and native chunks) between
 * three local stores and a remote API. Outgoing "SetOverrides" changes are sent at once when
 * online or queued otherwise, and ProcessActionAsync replays queued ones. After the server
 * accepts, UpdateSyncedAtAsync stamps sync times on the override stores or on the lesson item and
 * its official translation, chosen by IsOverride. Inbound sync pulls changes for a two-part scope
 * since the last stored time and writes each to the store matching its kind. The sync state
 * repository is given the entity name before its time is read or written.
 */
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using RenraVel.Helpers;
using RenraVel.Services.Remote;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace RenraVel.Services.Sync
{
    public class LessonItemOverridesSyncService : ILessonItemOverridesSyncService
    {
        private readonly ILessonItemRepository _localRepo;
        private readonly IUserTargetChunksRepository _targetRepo;
        private readonly IUserNativeRepository _nativeRepo;
        private readonly IUserNativeChunksRepository _nchunksRepo;
        private readonly IOfficialTranslationRepository _officialTransRepo;
        private readonly IUserItemOverridesApiClient _remoteApi;
        private readonly ISyncQueueRepository _queue;
        private readonly ISyncStateRepository<LessonItem> _sync;
        private readonly ISyncQueueRepository _queueRepo;
        private readonly ILogger<UserLessonLinkSyncService> _logger;
        

        /// <summary>
        /// Used as the queue entity type and as the key for this service's stored sync time.
        /// </summary>
        public string EntityName => "LessonItemOverride";

        public LessonItemOverridesSyncService(
            ILessonItemRepository localRepo,
            IUserTargetChunksRepository targetRepo,
            IUserNativeRepository nativeRepo,
            IUserNativeChunksRepository nchunksRepo,
            IOfficialTranslationRepository officialTransRepo,
            IUserItemOverridesApiClient remoteApi,
            ISyncQueueRepository queue,
            ISyncStateRepository<LessonItem> sync,
            ISyncQueueRepository queueRepo,
            ILogger<UserLessonLinkSyncService> logger)
        {
            _localRepo = localRepo;
            _targetRepo = targetRepo;
            _nativeRepo = nativeRepo;
            _nchunksRepo = nchunksRepo;
            _officialTransRepo = officialTransRepo;
            _remoteApi = remoteApi;
            _queue = queue;
            _sync = sync;
            _queueRepo = queueRepo;
            _logger = logger;


        }

        /// <summary>
        /// Replays a queued "SetOverrides" action. It returns true only when the server accepted
        /// the change and sync times were updated.
        /// </summary>
        public async Task<bool> ProcessActionAsync(SyncQueue action, CancellationToken ct = default)
        {
            try
            {
                // Only "SetOverrides" is replayed; any other action type returns false.
                if (action.ActionType == "SetOverrides")
                {
                    var dto = action.GetPayload<OverridesDto>();
                    var ok = await _remoteApi.SetOverridesAsync(dto, ct);
                    if (ok)
                    {
                        // Sync times are stamped only after the server accepted; the payload's
                        // IsOverride and Lang choose which rows are stamped.
                        await UpdateSyncedAtAsync(dto.IsOverride, dto.UserId, dto.LessonUid, dto.ItemUid, dto.Lang, DateTime.UtcNow, ct);
                    }
                    return ok;
                }
                return false;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Overrides ProcessAction failed: {Action}", action.ActionType);
                return false;
            }
        }

        // ===== Inbound sync =====
        public async Task<int> SyncFromRemoteAsync(string? scopeKey, CancellationToken ct = default)
        {
            // The first part, userId, is passed to every local upsert; the second, lessonUid,
            // filters the remote query.
            if (!SyncScopeHelper.TrySplit2(scopeKey, out var userId, out var lessonUid))
                return 0;

            // Sets the entity name on the shared sync state repository before the read and the
            // write below.
            _sync.SetEntity(EntityName);
            var last = await _sync.GetLastSyncedAtAsync(scopeKey, ct) ?? DateTime.MinValue;
            var remoteList = await _remoteApi.GetChangedListAsync(last, lessonUid, ct);

            // An empty response returns 0 and leaves the stored time unchanged.
            if (remoteList == null || remoteList.Count == 0) return 0;

            var applied = 0;
            // Each item is routed by its kind. Kinds not listed are skipped and not counted, so 2
            // TargetChunks items and 1 unknown kind give applied = 2. TargetChunks ignores Lang,
            // while both native kinds require it.
            foreach (var item in remoteList)
            {
                switch (item.Type)
                {
                    case OverrideKind.TargetChunks:
                        await _targetRepo.UpsertAsync(userId, item.LessonUid, item.ItemUid, item.Text, ct);
                        applied++;
                        break;
                    case OverrideKind.Native:
                        await _nativeRepo.UpsertAsync(userId, item.LessonUid, item.ItemUid, item.Lang!, item.Text, ct);
                        applied++;
                        break;
                    case OverrideKind.NativeChunks:
                        await _nchunksRepo.UpsertAsync(userId, item.LessonUid, item.ItemUid, item.Lang!, item.Text, ct);
                        applied++;
                        break;
                }
            }

            // The timestamp only advances when something was applied, so a response with only
            // unknown kinds is fetched again next time. It is the newest server UpdatedAt received.
            if (applied > 0)
                await _sync.SetLastSyncedAtAsync(scopeKey, remoteList.Max(x => x.UpdatedAt).UtcDateTime, ct);

            // Returns the number of items written locally, not the number received.
            return applied;
        }

        /// <summary>
        /// Unlike the learning item service, exceptions here are not caught and reach the caller.
        /// </summary>
        public async Task<int> SyncFromRemoteAndNotifyAsync(string? scopeKey = null, System.Action? onUpdated = null, CancellationToken ct = default)
        {
            if (!NetworkService.IsWebOnline) return 0;

            var changed = await SyncFromRemoteAsync(scopeKey, ct);
            if (changed > 0 && onUpdated != null)
            {
                await MainThread.InvokeOnMainThreadAsync(onUpdated);
            }
            return changed;
        }

        // ===== Enqueue =====
        public Task EnqueueOrSetOverridesAsync(string itemUid, OverridesDto dto, CancellationToken ct = default)
            => EnqueueActionAsync("SetOverrides", itemUid, dto, ct);

        // Interne helper
        private Task EnqueueActionAsync<TPayload>(string action, string key, TPayload payload, CancellationToken ct)
        {
            // Offline, the action is queued without trying the API.
            if (!NetworkService.IsWebOnline)
            {
                return _queueRepo.EnqueueAsync(entityType: EntityName, actionType: action, entityKey: key, payload: payload, ct: ct);
            }
            return TryRemoteOrEnqueueAsync(
                remoteCall: async () => {
                    var dto = (OverridesDto)(object)payload!;
                    // The short-circuit calls the API only for "SetOverrides". Any other action
                    // gives false and is queued.
                    bool ok = action == "SetOverrides" && await _remoteApi.SetOverridesAsync(dto, ct);

                    if (ok && action == "SetOverrides")
                    {
                        // After the override or translation times are stamped, the lesson item
                        // under the key is also touched. UpdateAsync runs only when that item
                        // exists locally.
                        await UpdateSyncedAtAsync(dto.IsOverride, dto.UserId, dto.LessonUid, dto.ItemUid, dto.Lang, DateTime.UtcNow, ct);

                        var localItem = await _localRepo.GetByUidAsync(key, ct);
                        if (localItem != null)
                        {
                            localItem.UpdatedAt = DateTime.UtcNow;
                            localItem.SyncedAt = DateTime.UtcNow;
                            await _localRepo.UpdateAsync(localItem, ct);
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
        /// A false result or any exception from the remote call or the local updates queues the
        /// action for ProcessActionAsync to retry.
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
                {
                    await _queueRepo.EnqueueAsync(entityType, action, key, payload, ct);
                }
            }
            catch
            {
                await _queueRepo.EnqueueAsync(entityType, action, key, payload, ct);
            }
        }

        /// <summary>
        /// IsOverride picks one of two groups of three stores. True stamps target chunks, native
        /// chunks and native text. False stamps the lesson item and the official translation's
        /// native and native-chunk times. The language-specific stores are matched by lang as well
        /// as user and item.
        /// </summary>
        private async Task UpdateSyncedAtAsync(bool isOverride, string userId, string lessonUid, string itemUid, string lang, DateTime syncedAt, CancellationToken ct = default)
        {
            // One timestamp taken here is written to all three stores in the chosen branch, so
            // they hold equal values.
            var now = DateTime.UtcNow;

            if (isOverride)
            {
                await _targetRepo.UpdateSyncedAtAsync(userId, itemUid, now, ct);
                await _nchunksRepo.UpdateSyncedAtAsync(userId, itemUid, lang, now, ct);
                await _nativeRepo.UpdateSyncedAtAsync(userId, itemUid, lang, now, ct);
            }
            else
            {
                await _localRepo.UpdateSyncedAtAsync(userId, itemUid, now, ct);
                await _officialTransRepo.UpdateNativeSyncedAtAsync(userId, itemUid, lang, now, ct);
                await _officialTransRepo.UpdateNativeChunksSyncedAtAsync(userId, itemUid, lang, now, ct);
            }
        }
    }
}
