/*
 * Pulls changed translations for one lesson from a remote API into the local repository, keeping a
 * watermark per scope key. The scope key must split into a user id and a lesson uid. Only the
 * lesson uid is sent to the API, while the full key names the watermark, so each user and lesson
 * pair advances on its own. The notify wrapper adds an online check, error logging and a callback
 * on the UI thread.
 */
using RenraVel.Helpers;
using RenraVel.Services.Remote;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;


namespace RenraVel.Services.Sync;

public class TranslationSyncService :
    ITranslationSyncService,
    IEntitySyncService
{
    private readonly ITranslationRepository _localRepo;
    private readonly ITranslationApiClient _remoteApi;
    private readonly ISyncStateRepository<Translation> _syncRepo;
    private readonly ILogger<TranslationSyncService> _logger;

    // --- IEntitySyncService ---
    public string EntityName => "Translation";

    public TranslationSyncService(
        ITranslationRepository localRepo,
        ITranslationApiClient remoteRepo,
        ISyncStateRepository<Translation> syncRepo,
        ILogger<TranslationSyncService> logger)
    {
        _localRepo = localRepo;
        _remoteApi = remoteRepo;
        _syncRepo = syncRepo;
        _logger = logger;
    }

    public async Task<bool> ProcessActionAsync(
        SyncQueue action,
        CancellationToken ct)
    {
        return false;
    }

    public async Task<int> SyncFromRemoteAsync(
        string? scopeKey = null,
        CancellationToken ct = default)
    {
        // A key that does not split into two parts returns 0 before any state is read, so nothing
        // is fetched or stored.
        if (!SyncScopeHelper.TrySplit2(scopeKey,
                out string userId, out string lessonUid)) return 0;
        var lastSyncedAt = await _syncRepo.GetLastSyncedAtAsync(scopeKey, ct)
                           ?? DateTime.MinValue;

        // With no watermark, DateTime.MinValue requests every translation of the lesson changed
        // since the earliest possible time.
        var remoteList = await _remoteApi.GetChangedListAsync(lastSyncedAt, lessonUid, ct);
        if (remoteList == null || remoteList.Count == 0)
            return 0;

        await _localRepo.UpsertRangeAsync(remoteList, ct);

        // Updated only after a non-empty upsert succeeds; an empty fetch keeps the old point. The
        // point is the newest server UpdatedAt received.
        await _syncRepo.SetLastSyncedAtAsync(
            scopeKey,
            remoteList.Max(x => (DateTime?)x.UpdatedAt) ?? lastSyncedAt,
            ct);

        return remoteList.Count;
    }

    // Helper nếu sau này bạn muốn load thêm liệu từ remote sau khi local đã hiển thị.
    public async Task<int> SyncFromRemoteAndNotifyAsync(
        string? scopeKey = null,
        Action? onRemoteUpdated = null,
        CancellationToken ct = default)
    {
        // When offline, or when the web mode is not online, it returns 0 without invoking the
        // callback.
        if (!NetworkService.IsWebOnline)
            return 0;
        int changed = 0;
        try
        {
            changed = await SyncFromRemoteAsync(scopeKey, ct);

            // The callback runs whenever the pull finishes without throwing, even when zero rows
            // changed or the key did not split.
            if (onRemoteUpdated != null)
            {
                await MainThread.InvokeOnMainThreadAsync(onRemoteUpdated);
            }
        }
        catch (Exception ex)
        {
            // Errors are logged and swallowed. If the pull threw, changed stays 0. If only the
            // callback threw, changed already holds the upserted count and is still returned. A
            // null scope key is logged as "__global__".
            _logger.LogError(ex,
                "SyncFromRemoteInBackgroundAsync failed (scope={Scope})",
                scopeKey ?? "__global__");
        }
        return changed;
    }
}
