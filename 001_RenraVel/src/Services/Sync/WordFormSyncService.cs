/*
 * Pulls word forms changed on the server into the local repository and tracks a timestamp
 * watermark per scope key. SyncFromRemoteAndNotifyAsync wraps the pull with an online check, a
 * main-thread callback when rows arrive, and error logging that turns failures into 0.
 */
using RenraVel.Services.Remote;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using Microsoft.Extensions.Logging;

namespace RenraVel.Services.Sync
{
    // 워드폼 동기화 
    public class WordFormSyncService : IWordFormSyncService
    {
        private readonly IWordFormRepository _localRepo;
        private readonly IWordFormApiClient _remoteApi;
        private readonly ISyncStateRepository<WordForm> _syncRepo;
        private readonly ILogger<WordFormSyncService> _logger;

        public string EntityName => "Word";
        public WordFormSyncService(
            IWordFormRepository localRepo,
            IWordFormApiClient remoteRepo,
            ISyncStateRepository<WordForm> syncRepo,
            ILogger<WordFormSyncService> logger)
        {
            _localRepo = localRepo;
            _remoteApi = remoteRepo;
            _syncRepo = syncRepo;
            _logger = logger;
        }

        public async Task<bool> ProcessActionAsync(SyncQueue action, CancellationToken ct) => false;
        public async Task<int> SyncFromRemoteAsync(string? scopeKey = null, CancellationToken ct = default)
        {             
            // The scope key, null included, only keys the stored watermark; with none stored the
            // pull starts at DateTime.MinValue and fetches everything.
            var since = (await _syncRepo.GetLastSyncedAtAsync(scopeKey, ct)) ?? DateTime.MinValue;

            var remoteList = await _remoteApi.GetChangedListAsync(since, ct);
            if (remoteList is null || remoteList.Count == 0)
                return 0;

            await _localRepo.UpsertRangeAsync(remoteList, ct);

            // The watermark moves only after a non-empty pull has been stored, so a failed upsert
            // is retried from the old timestamp. It is the newest server UpdatedAt received.
            var watermark = remoteList.Max(x => (DateTime?)x.UpdatedAt) ?? since;
            // Casting to DateTime? makes Max return null instead of throwing on an empty sequence,
            // with since as the fallback; rows updated at t1 and t3 store t3.
            await _syncRepo.SetLastSyncedAtAsync(scopeKey, watermark, ct);
            return remoteList.Count;
        }
        public async Task<int> SyncFromRemoteAndNotifyAsync(
            string? scopeKey = null,
            Action? onRemoteUpdated = null,
            CancellationToken ct = default)
        {
            // Offline returns 0 without a request.
            if (!NetworkService.IsWebOnline)
                return 0;

            try
            {
                var changed = await SyncFromRemoteAsync(scopeKey, ct);

                // The callback runs only when rows arrived, and on the main thread.
                if (changed > 0 && onRemoteUpdated is not null)
                    await MainThread.InvokeOnMainThreadAsync(onRemoteUpdated);

                return changed;
            }
            catch (Exception ex)
            {
                // Failures, including a throwing callback, are logged and returned as 0, the same
                // value as an up-to-date pull.
                _logger.LogError(ex,
                    "SyncFromRemoteInBackgroundAsync failed (scope={Scope})",
                    scopeKey ?? "__global__");
                return 0;
            }
        }

    }
}
