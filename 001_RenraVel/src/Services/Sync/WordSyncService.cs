/*
 * Pulls words changed on the server into the local repository and keeps a timestamp watermark per
 * scope key. SyncFromRemoteAndNotifyAsync wraps that pull with an online check, a main-thread
 * callback when rows changed, and logging that flattens errors to 0.
 */
using RenraVel.Services.Remote;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using Microsoft.Extensions.Logging;

namespace RenraVel.Services.Sync
{
    // 단어 동기화 조율자 (Orchestrator)
    public class WordSyncService : IWordSyncService
    {
        private readonly IWordRepository _localRepo;
        private readonly IWordApiClient _remoteApi;
        private readonly ISyncStateRepository<Word> _syncRepo;
        private readonly ILogger<WordSyncService> _logger;

        public string EntityName => "Word";
        public WordSyncService(
            IWordRepository localRepo,
            IWordApiClient remoteRepo,
            ISyncStateRepository<Word> syncRepo,
            ILogger<WordSyncService> logger)
        {
            _localRepo = localRepo;
            _remoteApi = remoteRepo;
            _syncRepo = syncRepo;
            _logger = logger;
        }

        public async Task<bool> ProcessActionAsync(SyncQueue action, CancellationToken ct) => false;
        public async Task<int> SyncFromRemoteAsync(string? scopeKey = null, CancellationToken ct = default)
        {             
            // The scope key, null included, only keys the watermark; with none stored the pull
            // starts at DateTime.MinValue and fetches everything.
            var since = (await _syncRepo.GetLastSyncedAtAsync(scopeKey, ct)) ?? DateTime.MinValue;

            var remoteList = await _remoteApi.GetChangedListAsync(since, ct);
            if (remoteList is null || remoteList.Count == 0)
                return 0;

            await _localRepo.UpsertRangeAsync(remoteList, ct);

            // The watermark moves only after the returned rows are upserted, and an empty result
            // leaves it untouched. It is the newest server UpdatedAt received.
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

                // The callback runs only when rows changed, and on the main thread.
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
