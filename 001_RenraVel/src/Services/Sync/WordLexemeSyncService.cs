/*
 * Pulls word lexemes changed on the server into the local repository and tracks a timestamp
 * watermark per scope key. The notify wrapper adds an online check, a main-thread callback when
 * rows arrive, and logging that turns any error into 0.
 */
using RenraVel.Services.Remote;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using Microsoft.Extensions.Logging;
namespace RenraVel.Services.Sync
{
    // 표제어 동기화 
    public class WordLexemeSyncService : IWordLexemeSyncService
    {
        private readonly IWordLexemeRepository _localRepo;
        private readonly IWordLexemeApiClient _remoteApi;
        private readonly ISyncStateRepository<WordLexeme> _syncRepo;
        private readonly ILogger<WordLexemeSyncService> _logger;

        public string EntityName => "Word";
        public WordLexemeSyncService(
            IWordLexemeRepository localRepo,
            IWordLexemeApiClient remoteRepo,
            ISyncStateRepository<WordLexeme> syncRepo,
            ILogger<WordLexemeSyncService> logger)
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

            // The newest server UpdatedAt received, read before the upsert, which stamps the
            // incoming rows with the device clock.
            var watermark = remoteList.Max(x => (DateTime?)x.UpdatedAt) ?? since;
            // If this upsert throws, the watermark computed above is never stored, so the next
            // pull starts again from the old since.
            await _localRepo.UpsertRangeAsync(remoteList, ct);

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
                // Failures, including a throwing callback, are logged and returned as 0, so
                // callers cannot tell them from an empty pull.
                _logger.LogError(ex,
                    "SyncFromRemoteInBackgroundAsync failed (scope={Scope})",
                    scopeKey ?? "__global__");
                return 0;
            }
        }
    }
}
