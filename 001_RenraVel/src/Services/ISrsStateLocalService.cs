using Zalrator.Domain.Entities;
using Zalrator.Domain.ReadModels;

namespace RenraVel.Services;

/// <summary>
/// Provides methods for managing and accessing spaced repetition system (SRS) state on the local device,
/// including retrieving and updating SRS grades and enqueuing upload operations.
/// </summary>
public interface ISrsStateLocalService
{
    // Preview what each grade maps to (for UI labels)
    /// <summary>
    /// Retrieves a dictionary containing preview timing information for each possible review grade
    /// for a specific flashcard, based on the supplied user and source identifiers.
    /// </summary>
    /// <remarks>This method is typically used to display timing labels or guidance to users when
    /// previewing the consequences of different review choices. All returned timings are relative to the
    /// provided <paramref name="now"/> value.</remarks>
    /// <param name="userId">The unique identifier of the user requesting the review grade preview.</param>
    /// <param name="sourceTable">The name of the source table containing the flashcard.</param>
    /// <param name="sourceId">The unique identifier of the flashcard to preview.</param>
    /// <param name="now">The reference time used to calculate preview timings for each possible grade.</param>
    /// <param name="ct">A cancellation token to observe while waiting for the task to complete.</param>
    /// <returns>A dictionary mapping each possible flashcard review grade to a string indicating the estimated time until the
    /// next review if that grade is selected. The dictionary will include all possible grades as keys, with each
    /// value representing the preview timing as a human-readable string.</returns>
    Task<Dictionary<FsrsGrade, string>> GetGradePreviewAsync(string userId, string sourceTable, string sourceId, DateTime now, CancellationToken ct = default);

    // CALL THIS from FlashcardsPage review button event
    /// <summary>
    /// Applies a review grade to the specified source entity for a user, updating its spaced repetition state.
    /// </summary>
    /// <remarks>Use this method to record a user's review of an entity, which determines how the entity is
    /// scheduled for future reviews. The method persists the updated state in the local data store and ensures any
    /// associated metadata is correct.</remarks>
    /// <param name="userId">The unique identifier of the user whose review state is being updated.</param>
    /// <param name="sourceTable">The name of the source table containing the entity to be reviewed.</param>
    /// <param name="sourceId">The unique identifier of the entity to which the review grade is being applied.</param>
    /// <param name="grade">The review grade to apply, indicating the user's recall performance for the entity.</param>
    /// <param name="now">The current UTC date and time to use as the base for scheduling the next review.</param>
    /// <param name="lexemeKey">A key representing the lexeme associated with the entity being reviewed.</param>
    /// <param name="ct">A cancellation token to observe while waiting for the task to complete.</param>
    /// <returns>A task that represents the asynchronous operation, containing the updated <see cref="SrsState"/> instance.</returns>
    Task<SrsState> ApplyReviewAsync(
        string userId,
        string sourceTable,
        string sourceId,
        FsrsGrade grade,
        DateTime now,
        string lexemeKey,
        CancellationToken ct = default);

    /// <summary>
    /// Asynchronously retrieves the identifiers of source entities that are due for review for a specific user and
    /// source table.
    /// </summary>
    /// <param name="userId">The unique identifier of the user for whom to retrieve due source IDs. This value cannot be null or empty.</param>
    /// <param name="sourceTable">The name of the source table containing the entities to check. This value cannot be null or empty.</param>
    /// <param name="nowUtc">The current date and time in Coordinated Universal Time (UTC) used to determine which entities are due.</param>
    /// <param name="ct">A cancellation token to observe while waiting for the task to complete.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains a list of source entity IDs that are
    /// due for review as of the specified time. The list will be empty if no entities are due.</returns>
    Task<List<string>> GetDueSourceIdsAsync(
        string userId,
        string sourceTable,
        DateTime nowUtc,
        CancellationToken ct = default);

    /// <summary>
    /// Asynchronously retrieves a list of spaced repetition system (SRS) states associated with a specific user and
    /// source root.
    /// </summary>
    /// <param name="userId">The unique identifier of the user whose SRS states are to be retrieved.</param>
    /// <param name="sourceRootId">The root identifier of the source to filter SRS states by.</param>
    /// <param name="ct">A cancellation token to observe while waiting for the task to complete.</param>
    /// <returns>A task that represents the asynchronous operation, containing a list of SRS states for the specified user and
    /// source. The list is empty if no matching states are found.</returns>
    Task<List<SrsState>> GetByRootIdAsync(
        string userId, string sourceRootId, CancellationToken ct = default);

    // BATCH: latest grade for a prompt (root:*) across many root ids, scoped by source_table
    /// <summary>
    /// Retrieves grade records for multiple prompts identified by their root IDs, optionally scoped by the provided
    /// source table.
    /// </summary>
    /// <remarks>This method is useful for bulk retrieval of grade information for prompts within a given
    /// user and source table. If the provided collection of root IDs is null or empty, the method returns an empty
    /// list.</remarks>
    /// <param name="userId">The unique identifier of the user whose grade records are being requested. Cannot be null or empty.</param>
    /// <param name="sourceRootIds">A collection of root IDs representing the sources for which grade records are to be retrieved. Can be empty if no
    /// filtering is required.</param>
    /// <param name="ct">A cancellation token to observe while waiting for the task to complete.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains a list of grade records matching the
    /// specified criteria. If no matching records are found, the list will be empty.</returns>
    Task<List<SrsPromptGradeDto>> GetPromptGradesByRootIdsAsync(
        string userId,
        IEnumerable<string> sourceRootIds,
        CancellationToken ct = default);
    
    /// <summary>
    /// Retrieves the SRS (Spaced Repetition System) state for a specific user and source item.
    /// </summary>
    /// <remarks>This method is typically used to determine the current learning or review state of an item
    /// within a user's SRS workflow. If the specified item has not been tracked for the user, the method returns
    /// null.</remarks>
    /// <param name="userId">The unique identifier of the user whose SRS state is being requested. Cannot be null or empty.</param>
    /// <param name="sourceTable">The name of the source table containing the SRS data. Cannot be null or empty.</param>
    /// <param name="sourceId">The unique identifier of the item within the source table. Cannot be null or empty.</param>
    /// <param name="ct">A cancellation token to observe while waiting for the task to complete.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the SRS state for the specified user
    /// and source item, or null if no state is found.</returns>
    Task<SrsState?> GetAsync(string userId, string sourceTable, string sourceId, CancellationToken ct = default);

    /// <summary>
    /// Enqueues a request to upload spaced repetition system (SRS) state changes to the remote server.
    /// </summary>
    Task EnqueueUploadAsync(string historyUid, string srsKey, CancellationToken ct = default);


    /// <summary>
    /// Gets SRS grade for flashcard grading per user on memory stabilisation for even uncommon wordform
    /// </summary>
    /// <param name="userId">The user whose grades are requested.</param>
    /// <param name="sourceTable">The source table the terms belong to.</param>
    /// <param name="termKeys">The term keys to look up.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>A dictionary mapping each term key to its grade.</returns>
    Task<Dictionary<string, FsrsGrade>> GetGradesAsync(
        string userId, string sourceTable, IEnumerable<string> termKeys, CancellationToken ct);
}
