/*
 * Declares storage operations for friend links between users: create, update, upsert, and delete
 * by entity or by link uid. Lookups go by uid, by requester and addressee pair, by user, or by
 * changes since an optional time.
 */
using Zalrator.Domain.Entities;

namespace Zalrator.Domain.Interfaces;

public interface IFriendLinkRepository
{
    Task AddAsync(FriendLink link, CancellationToken ct = default);
    Task UpdateAsync(FriendLink link, CancellationToken ct = default);
    Task UpsertAsync(FriendLink link, CancellationToken ct = default);
    Task DeleteAsync(FriendLink link, CancellationToken ct = default);
    Task DeleteAsync(string linkUid, CancellationToken ct = default);    
    Task<FriendLink> GetByUidAsync(string linkUid, CancellationToken ct = default);
    /// <summary>
    /// Has no default token, so callers must pass one.
    /// </summary>
    Task<FriendLink> GetLinkAsync(string requesterId, string addresseeId, CancellationToken ct);
    Task<IReadOnlyList<FriendLink>> GetFriendListAsync(string userId, CancellationToken ct);
    Task<List<FriendLink>> GetChangedListAsync(string userId, DateTime? since, CancellationToken ct = default);
}
