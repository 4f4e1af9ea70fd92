using Zalrator.Domain.Entities;

namespace RenraVel.Services
{
    /// <summary>
    /// Local learning-item storage, with favourite and book-membership lookups.
    /// </summary>
    public interface ILearningItemLocalService
    {
        /// <summary>
        /// Distinct from UpsertAsync below, since the name ties this one to upload.
        /// </summary>
        Task UploadUpsertAsync(LearningItem item, CancellationToken ct = default);
        Task SetArchivedAsync(string lbUid, string itemUid, bool isArchived, CancellationToken ct = default);
        /// <summary>
        /// The optional callback has the same meaning as in ILearningBookLocalService.GetListAsync.
        /// </summary>
        Task<List<LearningItem>> GetListByUserBookAsync(string lbUid, string langNative, Action? onRemoteUpdated = null, CancellationToken ct = default);

        Task UpsertAsync(LearningItem item, CancellationToken ct = default);
        
        /// <summary>
        /// Batch query to check if items are favorited across all user's learning books.
        /// Only returns true if the item exists in a book where IsArchived = false.
        /// </summary>
        /// <param name="userId">Current user ID.</param>
        /// <param name="langTarget">Target language code.</param>
        /// <param name="sourceTable">Source table name.</param>
        /// <param name="sourceIds">List of source IDs to check.</param>
        /// <param name="ct">Cancellation token.</param>
        /// <returns>Dictionary mapping source_id to IsFavorited status.</returns>
        Task<Dictionary<string, bool>> GetFavoriteStatusAcrossBooksAsync(
            string userId,
            string langTarget,
            string sourceTable,
            List<string> sourceIds,
            CancellationToken ct = default);

        /// <summary>
        /// For a single item, returns all learning book uids where it is NOT archived (IsArchived == false).
        /// Used by the Document Viewer star button flow.
        /// </summary>
        Task<HashSet<string>> GetActiveBookIdsForItemAsync(
            string userId,
            string langTarget,
            string sourceTable,
            string sourceId,
            CancellationToken ct = default);

        /// <summary>
        /// Unlike GetActiveBookIdsForItemAsync, the name does not limit the result to non-archived
        /// books.
        /// </summary>
        Task<List<string>> GetBookIdsForItemAsync(string userId, string langTarget, string sourceTable, string sourceId, CancellationToken ct = default);

        /// <summary>
        /// langNative selects which translations are attached to the returned items.
        /// </summary>
        Task<List<LearningItem>> GetListBySourceIdsAsync(List<string> sourceIds, string langNative, CancellationToken ct = default);
        /// <summary>
        /// Looks items up by their own UIDs, where the method above looks them up by source ids.
        /// </summary>
        Task<List<LearningItem>> GetListByUidsAsync(List<string> learningItemUids, string langNative, CancellationToken ct = default);
        /// <summary>
        /// Same as the overload with the callback, minus the remote-update notification.
        /// </summary>
        Task<List<LearningItem>> GetListByUserBookAsync(string lbUid, string langNative, CancellationToken ct = default);
        /// <summary>
        /// Fills in the source entities of items that are already loaded, in langNative.
        /// </summary>
        Task<List<LearningItem>> AttachSourceEntities(List<LearningItem> items, string langNative, CancellationToken ct = default);

        /// <summary>
        /// Takes no language, unlike the other list methods, so no translations are requested.
        /// </summary>
        Task<List<LearningItem>> GetByLearningBookAsync(string learningBookUid, CancellationToken ct = default);
        /// <summary>
        /// Returns the lesson UIDs that the book's items refer to.
        /// </summary>
        Task<List<string>> GetLessonUidsByLearningBookAsync(string learningBookUid, CancellationToken ct = default);

        /// <summary>
        /// Makes sure the records the book depends on are present locally.
        /// </summary>
        Task EnsureLearningBookDependenciesAsync(string bookUid, CancellationToken ct = default);
    }
}
