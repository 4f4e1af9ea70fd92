/*
 * Declares storage for learning books: bulk upsert, add, update, archive toggling and delete by
 * book uid. Reads return a book, its title, a user's books per target language, item and due
 * counts, and books changed since an optional time.
 */
using Zalrator.Domain.Entities;

namespace Zalrator.Domain.Interfaces;

public interface ILearningBookRepository
{
    Task UpsertRangeAsync(IEnumerable<LearningBook> entities, CancellationToken ct = default);
    Task AddAsync(LearningBook learningBook, CancellationToken ct = default);
    Task UpdateAsync(LearningBook learningBook, CancellationToken ct = default);
    Task SetArchivedAsync(string lbUid, bool isArchived, CancellationToken ct = default);
    Task DeleteAsync(string lbUid, CancellationToken ct = default);
    Task<LearningBook> GetByUidAsync(string lbUid, CancellationToken ct = default);
    Task<string> GetTitleAsync(string lbUid, CancellationToken ct = default);
    Task<List<LearningBook>> GetListAsync(string userId, string langTarget, CancellationToken ct = default);
    Task<int> ItemCountAsync(string lbUid, CancellationToken ct = default);
    /// <summary>
    /// localCutoff is supplied by the caller, so the cutoff moment is decided outside this
    /// contract.
    /// </summary>
    Task<int> GetTotalDueCountByBookAsync(string userId, string learningBookUid, DateTime localCutoff, CancellationToken ct = default);
    Task<List<LearningBook>> GetChangedListAsync(string userId, DateTime? since, CancellationToken ct = default);
}
