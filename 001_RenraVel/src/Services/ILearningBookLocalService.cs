/*
 * Contract for local learning-book storage: adding, renaming, archiving and deleting books,
 * listing a user's books per target language, and reading titles, item counts and due totals.
 */
using Zalrator.Domain.Entities;

namespace RenraVel.Services
{
    public interface ILearningBookLocalService
    {
        Task<bool> AddBookAsync(string userID, string langTarget, string title, CancellationToken ct = default);
        Task RenameAsync(LearningBook learningBook, CancellationToken ct = default);

        Task<bool> SetArchivedAsync(string lbUid, bool isArchived, CancellationToken ct = default);
        Task<bool> DeleteAsync(string lbUid, CancellationToken ct = default);

        /// <summary>
        /// Overload taking an onRemoteUpdated callback; the other GetListAsync overload lists books
        /// without one.
        /// </summary>
        Task<List<LearningBook>> GetListAsync(string userId, string langTarget, Action onRemoteUpdated, CancellationToken ct = default);

        Task AddAsync(LearningBook learningBook, CancellationToken ct = default);

        Task<string> GetTitleAsync(string lbUid, CancellationToken ct = default);

        Task<List<LearningBook>> GetListAsync(string userId, string langTarget, CancellationToken ct = default);

        Task<int> ItemCountAsync(string lbUid, CancellationToken ct = default);

        /// <summary>
        /// The due count takes a local cutoff time, not a UTC one.
        /// </summary>
        Task<int> GetTotalDueCountByBookAsync(string userId, string learningBookUid, DateTime localCutoff, CancellationToken ct = default);
    }
}
