/*
 * Extends IEntitySyncService with share and unshare operations, each taking only a LessonShareDto.
 */
using Zalrator.Contracts.Shared;

namespace RenraVel.Services.Sync;

public interface ILessonShareSyncService : IEntitySyncService
{
    Task EnqueueOrShareAsync(LessonShareDto dto, CancellationToken ct = default);
    Task EnqueueOrUnshareAsync(LessonShareDto dto, CancellationToken ct = default);
}
