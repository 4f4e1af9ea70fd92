/*
 * Keeps learning items in step between a local store and a remote API in both directions. Outgoing
 * changes are sent at once when the web is reachable and queued otherwise. ProcessActionAsync
 * later replays queued "Upsert" and "SetArchived"/"Archive" actions, and each accepted send stamps
 * SyncedAt on the local record when one exists. Inbound sync reads a per-scope last-synced time
 * and pulls the items changed since then. It then syncs the lessons, lesson items and translations
 * behind those items, stores the items and advances the stored time. The action names written when
 * enqueuing match the cases ProcessActionAsync replays.
 */
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using RenraVel.Helpers;
using RenraVel.Models;
using RenraVel.Services.Remote;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace RenraVel.Services.Sync
{
    public class LearningItemSyncService : ILearningItemSyncService
    {
        private readonly ILearningItemRepository _localRepo;
        private readonly ILearningItemApiClient _remoteApi;
        private readonly ISyncStateRepository<LearningItem> _syncRepo;
        private readonly ISyncQueueRepository _queueRepo;
        private readonly ILogger<LearningItemSyncService> _logger;
        private readonly ILessonItemRepository _lessonItemRepo;
        private readonly ILessonSyncService _lessonSync;
        private readonly ILessonItemSyncService _lessonItemSync;
        private readonly ITranslationSyncService _transSync;
        /// <summary>
        /// Written as the entity type on each queue entry this service creates.
        /// </summary>
        public string EntityName => "LearningItem";

        public LearningItemSyncService(
            ILearningItemRepository localRepo,
            ILearningItemApiClient remoteRepo,
            ISyncStateRepository<LearningItem> syncRepo,
            ISyncQueueRepository queueRepo,
            ILogger<LearningItemSyncService> logger,
            ILessonItemRepository lessonItemRepo,
            ILessonSyncService lessonSync,
            ILessonItemSyncService lessonItemSync,
            ITranslationSyncService transSync)
        {
            _localRepo = localRepo;
            _remoteApi = remoteRepo;
            _syncRepo = syncRepo;
            _queueRepo = queueRepo;
            _logger = logger;
            _lessonItemRepo = lessonItemRepo;
            _lessonSync = lessonSync;
            _lessonItemSync = lessonItemSync;
            _transSync = transSync;
        }

        /// <summary>
        /// Returns true only when the server accepted the action. An unknown action type, a missing
        /// payload, a rejection or any exception gives false. An exception while updating the local
        /// record after the remote call succeeded also ends in the catch and yields false.
        /// </summary>
        public async Task<bool> ProcessActionAsync(SyncQueue action, CancellationToken ct)
        {
            try
            {
                switch (action.ActionType)
                {
                    case "Upsert":
                        {
                            var dto = action.GetPayload<Zalrator.Contracts.Shared.LearningItemDto>();
                            // A payload that deserialises to null cannot be sent, so the action
                            // reports failure without calling the API.
                            if (dto == null) return false;

                            var ok = await _remoteApi.UpsertAsync(dto, ct);
                            if (!ok)
                            {
                                return false;
                            }

                            // Remote bevestigd → metadata bijwerken
                            var uid = action.EntityKey;
                            // Lokale record ophalen voor bijwerken (optioneel, maar netjes)
                            var local = await _localRepo.GetByUidAsync(uid, ct);
                            if (local != null)
                            {
                                // Only SyncedAt changes here; UpdatedAt is left as stored, unlike
                                // the archive path below.
                                local.SyncedAt = DateTime.UtcNow;

                                await _localRepo.UpsertAsync(local, ct);
                            }
                            return ok;
                        }

                    // Both action names are handled the same way; the enqueue path writes
                    // "SetArchived".
                    case "Archive":
                    case "SetArchived":
                        {
                            var dto = action.GetPayload<LearningItemArchivedDto>();
                            if (dto is null) return false;
                            var ok = await _remoteApi.SetArchivedAsync(dto, ct);
                            if (ok)
                            {
                                // The local record is found by the payload's ItemUid rather than
                                // the queue EntityKey; EnqueueOrSetArchivedAsync sets both to the
                                // same uid.
                                var local = await _localRepo.GetByUidAsync(dto.ItemUid, ct);
                                if (local != null)
                                {

                                    // The archive flag is copied locally so the device shows the
                                    // state the server just accepted.
                                    local.IsArchived = dto.IsArchived;
                                    local.UpdatedAt = DateTime.UtcNow;

                                    local.SyncedAt = DateTime.UtcNow;

                                    await _localRepo.UpsertAsync(local, ct);
                                }
                            }
                            return ok;
                        }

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

        // ===== Inbound sync =====
        public async Task<int> SyncFromRemoteAsync(string? scopeKey = null, CancellationToken ct = default)
        {
            // The scope key must split into two parts. The first is ignored and the second, lbUid,
            // filters the remote query. A scope that fails to split returns 0 without touching
            // sync state.
            if (!SyncScopeHelper.TrySplit2(scopeKey, out var _ /*userId*/, out var lbUid))
                return 0;

            // With no stored time, DateTime.MinValue makes the first sync pull every change the
            // server reports.
            var last = await _syncRepo.GetLastSyncedAtAsync(scopeKey, ct)
               ?? DateTime.MinValue;

            var remoteList = await _remoteApi.GetChangedListAsync(last, lbUid, ct);

            // An empty result leaves the stored time unchanged.
            if (remoteList is null || remoteList.Count == 0)
            {
                return 0;
            }

            // Collects the distinct SourceIds of items not flagged for deletion; SourceIds A, A, B
            // give [A, B].
            var lessonItemUids = remoteList
    .Where(x => !x.IsToDelete)
    .Select(x => x.SourceId)
    .Distinct()
    .ToList();

            var lessonUids = await _lessonItemRepo
                .ResolveLessonUidsByLessonItemUidsAsync(lessonItemUids, ct);

            // For each resolved lesson, lessons, lesson items and translations are pulled in that
            // order before the learning items are stored. Each scope is "userId|lessonUid" built
            // from the current session, not from the scope key's first part.
            foreach (var lessonUid in lessonUids)
            {
                await _lessonSync.SyncFromRemoteAndNotifyAsync($"{UserSession.Instance.UserId}|{lessonUid}", null, ct);
                await _lessonItemSync.SyncFromRemoteAndNotifyAsync($"{UserSession.Instance.UserId}|{lessonUid}", null, ct);
                await _transSync.SyncFromRemoteAndNotifyAsync($"{UserSession.Instance.UserId}|{lessonUid}", null, ct);
            }

            // The newest change time in the pulled list sets the next lower bound, so changes
            // recorded after the query are fetched on the next sync. It is read before the upsert,
            // which stamps newly added items with the device clock.
            var nextLowerBound = remoteList.Max(x => (DateTime?)x.UpdatedAt) ?? last;

            // The whole pulled list is handed to the local repository, including items flagged
            // IsToDelete.
            await _localRepo.UpsertRangeAsync(remoteList, ct);

            // The time is saved only after the upsert. If the upsert throws, the same changes are
            // pulled on the next sync.
            await _syncRepo.SetLastSyncedAtAsync(scopeKey, nextLowerBound, ct);

            // The count covers every pulled item, deleted-flagged ones included.
            return remoteList.Count;
        }

        /// <summary>
        /// Offline, it returns 0 without reading sync state. Exceptions are logged with
        /// "__global__" for a null scope, and 0 is returned. The callback runs on the main thread
        /// only when at least one item was pulled.
        /// </summary>
        public async Task<int> SyncFromRemoteAndNotifyAsync(string? scopeKey = null, Action? onRemoteUpdated = null, CancellationToken ct = default)
        {
            if (!NetworkService.IsWebOnline) return 0;

            try
            {
                var last = await _syncRepo.GetLastSyncedAtAsync(scopeKey, ct) ?? DateTime.MinValue;
                _ = last;
                var changed = await SyncFromRemoteAsync(scopeKey, ct);

                if (changed > 0 && onRemoteUpdated != null)
                {
                    await MainThread.InvokeOnMainThreadAsync(onRemoteUpdated);
                }
                return changed;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "SyncFromRemoteInBackgroundAsync failed (scope={Scope})", scopeKey ?? "__global__");
                return 0;
            }
        }
        // ===== Enqueue =====
        public Task EnqueueOrUpsertAsync(string itemUid, LearningItemDto dto, CancellationToken ct = default)
            => EnqueueActionAsync("Upsert", itemUid, dto, ct);

        /// <summary>
        /// The archive payload carries only the item uid and the new flag.
        /// </summary>
        public Task EnqueueOrSetArchivedAsync(string itemUid, bool isArchived, CancellationToken ct = default)
            => EnqueueActionAsync("SetArchived", itemUid, new LearningItemArchivedDto(itemUid, isArchived), ct);

        // Interne helper
        private Task EnqueueActionAsync<TPayload>(string action, string key, TPayload payload, CancellationToken ct)
        {
            // Offline, the action goes straight to the queue without trying the API.
            if (!NetworkService.IsWebOnline)
            {
                return _queueRepo.EnqueueAsync(entityType: EntityName, actionType: action, entityKey: key, payload: payload, ct: ct);
            }
            return TryRemoteOrEnqueueAsync(
                remoteCall: async () => {
                    // The action name picks the API call. The generic payload is cast through
                    // object; a payload of the wrong type throws, and TryRemoteOrEnqueueAsync then
                    // queues it.
                    var ok = action switch
                    {
                        "Upsert" => await _remoteApi.UpsertAsync((LearningItemDto)(object)payload!, ct),
                        "SetArchived" => await _remoteApi.SetArchivedAsync((LearningItemArchivedDto)(object)payload!, ct),
                        _ => false
                    };

                    if (ok)
                    {
                        var local = await _localRepo.GetByUidAsync(key, ct);
                        if (local != null)
                        {
                            switch (action)
                            {
                                case "Upsert":
                                    // Unlike the replay path, a direct upsert also refreshes
                                    // UpdatedAt.
                                    local.UpdatedAt = DateTime.UtcNow;
                                    local.SyncedAt = DateTime.UtcNow;
                                    break;
                                case "SetArchived":
                                    local.IsArchived = ((LearningItemArchivedDto)(object)payload!).IsArchived;
                                    local.UpdatedAt = DateTime.UtcNow;
                                    local.SyncedAt = DateTime.UtcNow;
                                    break;
                            }

                            await _localRepo.UpsertAsync(local, ct);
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
        /// A false result or any exception queues the same action, key and payload, so a later
        /// ProcessActionAsync retries it. An exception from the local update after the server
        /// accepted also queues it, so the change is sent again.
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
    }
}
