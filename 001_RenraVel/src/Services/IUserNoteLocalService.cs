using Zalrator.Domain.Entities;

namespace RenraVel.Services
{
    /// <summary>
    /// Stores user notes attached to source entities.
    /// </summary>
    public interface IUserNoteLocalService
    {
        /// <summary>
        /// Takes userId first, while UpsertAsync takes the login user last; the two orders are easy
        /// to mix up.
        /// </summary>
        Task SaveAsync(
                        string userId,
                        string sourceTable,
                        string sourceUid,
                        string lessonUid,
                        string title,
                        string deltaJson,
                        string htmlRaw,
                        CancellationToken ct = default);

        /// <summary>
        /// Saves/updates a user note for a given source entity (LearningItem or LearningBookItem...).
        /// If (LoginUserId, SourceTable, SourceUid) already exists, updates it; otherwise inserts a new record.
        /// </summary>
        /// <param name="sourceTable">"LearningItem" or "LearningBookItem"</param>
        /// <param name="sourceUid">UID of the source item</param>
        /// <param name="lessonUid">Lesson UID from the source item</param>
        /// <param name="title">Title</param>
        /// <param name="deltaJson">Content as Delta JSON</param>
        /// <param name="htmlRaw">Extracted plain/HTML text (can be empty)</param>
        /// <param name="loginUserId">Current login user (owner of the note)</param>
        /// <param name="ct">Cancellation token</param>
        Task<UserNote?> UpsertAsync(
            string sourceTable,
            string sourceUid,
            string lessonUid,
            string title,
            string deltaJson,
            string htmlRaw,
            string loginUserId,
            CancellationToken ct = default);

        /// <summary>Deletes the specified note.</summary>
        Task<bool> DeleteAsync(
            string noteUid,
            string loginUserId,
            CancellationToken ct = default);

        /// <summary>
        /// Returns the current user's note for the given source, or null if none.
        /// Uses soft delete: IsDeleted == false AND DeleteAt == null.
        /// </summary>
        Task<UserNote?> GetMineAsync(
            string sourceTable,
            string sourceUid,
            string loginUserId,
            CancellationToken ct = default);

        /// <summary>
        /// Returns notes by keyword . Case-insensitive, newest first.
        /// Searches: LEFT JOIN to prefer LearningBookItem if both exist, otherwise LearningItem.
        /// </summary>
        Task<List<UserNote>> SearchAsync(
            string loginUserId,
            string? keyword,
            int take = 50,
            CancellationToken ct = default);
    }
}
