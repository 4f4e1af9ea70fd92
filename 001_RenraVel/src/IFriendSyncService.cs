/*
 * Friend-link sync contract. It combines generic entity sync and FriendLinkDto upload with six
 * per-action methods, each keyed by a link UID and cancellable through a token.
 */
using Zalrator.Contracts.Shared;
using RenraVel.Services.Sync;

public interface IFriendSyncService : IEntitySyncService, IEntitySyncUpload<FriendLinkDto>
{
    Task EnqueueOrAcceptAsync(string linkUid, CancellationToken ct = default);
    Task EnqueueOrRejectAsync(string linkUid, CancellationToken ct = default);
    Task EnqueueOrRemoveFriendAsync(string linkUid, CancellationToken ct = default);

    Task EnqueueOrCancelAsync(string linkUid, CancellationToken ct = default);
    Task EnqueueOrBlockAsync(string linkUid, CancellationToken ct = default);
    Task EnqueueOrUnblockAsync(string linkUid, CancellationToken ct = default);
}
