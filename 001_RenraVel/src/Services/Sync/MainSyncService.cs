/*
 * Runs a two-phase sync between the local store and a remote service. First it drains the local
 * sync queue, handing each queued action to the per-entity sync service that matches its entity
 * name and recording each outcome through the queue repository. Then it starts per-entity
 * downloads of remote changes for the current session user. Services are resolved from a fresh DI
 * scope, one for the upload loop and one inside the background download task, so scoped
 * dependencies live only for that phase.
 */
using Zalrator.Domain.Entities;
using RenraVel.Models;

namespace RenraVel.Services.Sync;

public class MainSyncService : ISyncService
{
    private readonly ISyncQueueRepository _queueRepo;
    private readonly IServiceScopeFactory _scopeFactory;
    private readonly ILogger<MainSyncService> _logger;

    public MainSyncService(
        ISyncQueueRepository queueRepo,
        IServiceScopeFactory scopeFactory,
        ILogger<MainSyncService> logger)
    {
        _queueRepo = queueRepo;
        _scopeFactory = scopeFactory;
        _logger = logger;

    }

    /// <summary>
    /// Upload runs before download so local edits are sent before remote rows are pulled in.
    /// Because download work is started in the background, the returned task completes, and the
    /// completion message is logged, while downloads may still be running.
    /// </summary>
    public async Task SyncAllAsync(CancellationToken ct = default)
    {
        _logger.LogInformation("=== Start Full Sync ===");

        await UploadLocalChangesAsync(ct);
        await DownloadRemoteChangesAsync(ct);

        _logger.LogInformation("=== Sync Completed ===");
    }

    public async Task UploadLocalChangesAsync(CancellationToken ct = default)
    {
        // The queue is read once, ordered oldest first by the repository, so items enqueued during
        // this loop wait for the next call. One scope is shared by every action in the pass.
        var actions = await _queueRepo.PeekAllAsync(ct);
        using var scope = _scopeFactory.CreateScope();
        foreach (var action in actions)
        {
            try
            {
                // Dispatch is by the queued entity name string. Most names come from nameof on
                // domain types, so they match each type's simple name, while "LessonItemOverride"
                // is a literal. Any other name yields false, which counts as a failed attempt
                // rather than dropping the row, so the repository's retry limit decides when it
                // leaves the queue.
                bool success = action.EntityName switch
                {
                    nameof(Zalrator.Domain.Entities.UserLanguage) => await scope.ServiceProvider.GetRequiredService<IUserLanguageSyncService>().ProcessActionAsync(action, ct),
                    nameof(Zalrator.Domain.Entities.Word) => await scope.ServiceProvider.GetRequiredService<IWordSyncService>().ProcessActionAsync(action, ct),
                    nameof(Zalrator.Domain.Entities.FriendLink) => await scope.ServiceProvider.GetRequiredService<IFriendSyncService>().ProcessActionAsync(action, ct),
                    nameof(Zalrator.Domain.Entities.Lesson) => await scope.ServiceProvider.GetRequiredService<ILessonSyncService>().ProcessActionAsync(action, ct),
                    nameof(Zalrator.Domain.Entities.LessonShare) => await scope.ServiceProvider.GetRequiredService<ILessonShareSyncService>().ProcessActionAsync(action, ct),
                    nameof(Zalrator.Domain.Entities.LessonItem) => await scope.ServiceProvider.GetRequiredService<ILessonItemSyncService>().ProcessActionAsync(action, ct),
                    "LessonItemOverride" => await scope.ServiceProvider.GetRequiredService<ILessonItemOverridesSyncService>().ProcessActionAsync(action, ct),
                    nameof(Zalrator.Domain.Entities.UserLessonLink) => await scope.ServiceProvider.GetRequiredService<IUserLessonLinkSyncService>().ProcessActionAsync(action, ct),
                    nameof(Zalrator.Domain.Entities.Translation) => await scope.ServiceProvider.GetRequiredService<ITranslationSyncService>().ProcessActionAsync(action, ct),
                    nameof(Zalrator.Domain.Entities.UserNote) => await scope.ServiceProvider.GetRequiredService<IUserNoteSyncService>().ProcessActionAsync(action, ct),
                    nameof(Zalrator.Domain.Entities.LearningBook) => await scope.ServiceProvider.GetRequiredService<ILearningBookSyncService>().ProcessActionAsync(action, ct),
                    nameof(Zalrator.Domain.Entities.LearningItem) => await scope.ServiceProvider.GetRequiredService<ILearningItemSyncService>().ProcessActionAsync(action, ct),

                    _ => false
                };
                // Each outcome is recorded before moving on: success deletes the row, and a false
                // result bumps its retry count with a generic message.
                await _queueRepo.MarkAsTriedAsync(action.QueueUid, success, success ? null : "Sync failed", ct);
            }
            catch (Exception ex)
            {
                // An exception from one handler is recorded against that row and logged, and the
                // loop continues with the next action instead of aborting the pass.
                await _queueRepo.MarkAsTriedAsync(action.QueueUid, false, ex.Message, ct);
                _logger.LogError(ex, "Error syncing {Entity}:{Key}", action.EntityName, action.EntityKey);
            }
        }

        try
        {
            var upSyncApiClient = scope.ServiceProvider.GetRequiredService<IUpSyncApiClient>();
        }
        catch (Exception ex) { _logger.LogError(ex,"Error syncing "); }
    }
    /// <summary>
    /// Returns a completed task at once. The downloads run on a thread-pool task that is not
    /// awaited here, so callers cannot observe its completion or its exceptions. Passing ct to
    /// Task.Run means the task never starts if the token is already cancelled.
    /// </summary>
    public Task DownloadRemoteChangesAsync(CancellationToken ct = default)
    {
        _ = Task.Run(async () =>
        {
            // The scope is created inside the background task so it stays alive for all the
            // downloads; a scope created outside would be disposed as soon as this method
            // returned.
            using var scope = _scopeFactory.CreateScope();
            // The user id is read once when the task runs, so every entity below is synced for the
            // same user even if the session changes mid-way.
            var userId = UserSession.Instance.UserId;
            // 🔵 User languages
            try
            {
                // Each entity has its own try/catch so one failing download does not stop the
                // rest. They run one after another in this fixed order, with languages and words
                // ahead of lessons and learning data.
                await scope.ServiceProvider.GetRequiredService<IUserLanguageSyncService>()
                    .SyncFromRemoteAndNotifyAsync(userId, ct: ct);
            }
            catch (Exception ex) { _logger.LogError(ex, "Error downloading remote changes : UserLanguage"); }
            //  WordLexemes
            try
            {
                await scope.ServiceProvider.GetRequiredService<IWordLexemeSyncService>()
                    .SyncFromRemoteAndNotifyAsync(userId, ct: ct);
            }
            catch (Exception ex) { _logger.LogError(ex, "Error downloading remote changes : WordLexeme"); }

            //  Words
            try
            {
                await scope.ServiceProvider.GetRequiredService<IWordSyncService>()
                    .SyncFromRemoteAndNotifyAsync(userId, ct: ct);
            }
            catch (Exception ex) { _logger.LogError(ex, "Error downloading remote changes : Word"); }

            //  WordForms
            try
            {
                await scope.ServiceProvider.GetRequiredService<IWordFormSyncService>()
                    .SyncFromRemoteAndNotifyAsync(userId, ct: ct);
            }
            catch (Exception ex) { _logger.LogError(ex, "Error downloading remote changes : WordForm"); }

            //  FriendLinks
            try
            {
                await scope.ServiceProvider.GetRequiredService<IFriendSyncService>()
                    .SyncFromRemoteAndNotifyAsync(userId, ct: ct);
            }
            catch (Exception ex) { _logger.LogError(ex, "Error downloading remote changes : FriendLink"); }

            // Lessons
            try
            {
                // Lessons are the only entity given a scope key of the user id followed by '|';
                // the others receive the bare user id. No onRemoteUpdated callback is passed in
                // any of these calls, so nothing is posted to the UI thread from here.
                await scope.ServiceProvider.GetRequiredService<ILessonSyncService>()
                    .SyncFromRemoteAndNotifyAsync($"{userId}|", ct: ct);
            }
            catch (Exception ex) { _logger.LogError(ex, "Error downloading remote changes : Lesson"); }


            // LessonShares
            try
            {
                await scope.ServiceProvider.GetRequiredService<ILessonShareSyncService>()
                    .SyncFromRemoteAndNotifyAsync(userId, ct: ct);
            }
            catch (Exception ex) { _logger.LogError(ex, "Error downloading remote changes : LessonShare"); }

            // User lesson link
            try
            {
                await scope.ServiceProvider.GetRequiredService<IUserLessonLinkSyncService>()
                    .SyncFromRemoteAndNotifyAsync(userId, ct: ct);
            }
            catch (Exception ex) { _logger.LogError(ex, "Error downloading remote changes : UserLessonLink"); }

            // LearningBooks
            try
            {
                await scope.ServiceProvider.GetRequiredService<ILearningBookSyncService>()
                    .SyncFromRemoteAndNotifyAsync(userId, ct: ct);
            }
            catch (Exception ex) { _logger.LogError(ex, "Error downloading remote changes : LearningBook"); }

            // SRS backup
            try
            {
                await scope.ServiceProvider.GetRequiredService<ISrsStateSyncService>()
                    .SyncFromRemoteAndNotifyAsync(userId, ct: ct);
            }
            catch (Exception ex) { _logger.LogError(ex, "Error downloading remote changes : SrsState"); }

            // Flashcard Reviews
            try
            {
                await scope.ServiceProvider.GetRequiredService<IFlashcardHistorySyncService>()
                    .SyncFromRemoteAndNotifyAsync(userId, ct: ct);
            }
            catch (Exception ex) { _logger.LogError(ex, "Error downloading remote changes : FlashcardHistory"); }

        }, ct);
        return Task.CompletedTask;
    }
}
