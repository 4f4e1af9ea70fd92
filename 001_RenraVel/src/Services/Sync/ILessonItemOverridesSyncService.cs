/*
 * Item override sync, adding one push entry point keyed by item uid.
 */
using Zalrator.Contracts.Shared;

namespace RenraVel.Services.Sync;

public interface ILessonItemOverridesSyncService : IEntitySyncService
{
    Task EnqueueOrSetOverridesAsync(string itemUid, OverridesDto dto, CancellationToken ct = default);
}
