/*
 * Manages user notes attached to a source row and identified by note uid. Notes are added,
 * updated, upserted, deleted or upserted as a range. Reads find a note by uid, the login user's
 * note on a source, or every note on a source. A keyword search is capped by take, which defaults
 * to 50. A user's changes in a lesson since a time can also be listed.
 */
using Zalrator.Domain.Entities;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Zalrator.Domain.Interfaces;

public interface IUserNoteRepository
{
    Task UpsertRangeAsync(IEnumerable<UserNote> entities, CancellationToken ct = default);
    Task AddAsync(UserNote note, CancellationToken ct = default);
    Task UpdateAsync(UserNote note, CancellationToken ct = default);
    Task UpsertAsync(UserNote note, CancellationToken ct);
    Task DeleteAsync(UserNote note, CancellationToken ct = default);
    Task<UserNote?> GetByUidAsync(string noteUid, CancellationToken ct = default);
    Task<UserNote?> GetMineAsync(string? sourceTable, string? sourceUid, string loginUserId, CancellationToken ct = default);
    Task<List<UserNote>> GetAllBySourceAsync(string sourceTable, string sourceUid, CancellationToken ct = default);
    Task<List<UserNote>> SearchAsync(string? loginUserId, string? keyword, int take = 50, CancellationToken ct = default);
    Task<List<UserNote>> GetChangedListAsync(string userId, string lessonUid, DateTime? since, CancellationToken ct = default);
}
