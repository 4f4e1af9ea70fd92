/*
 * Declares a read and an upsert for a Friend record keyed by user id.
 */
using Zalrator.Domain.Entities;

namespace Zalrator.Domain.Interfaces;

public interface IFriendRepository
{
    Task<Friend> GetFriendAsync(string userId, CancellationToken ct = default);
    Task UpsertFriendAsync(Friend friend, CancellationToken ct = default);
}
