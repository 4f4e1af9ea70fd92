/*
 * Extends IEntitySyncService with a save of UserNoteDto keyed by noteUid.
 */
using Zalrator.Contracts.Shared;

namespace RenraVel.Services.Sync;

public interface IUserNoteSyncService : IEntitySyncService
{
    Task EnqueueOrSaveAsync(string noteUid, UserNoteDto dto, CancellationToken ct = default);
}
