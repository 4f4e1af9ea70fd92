/*
 * Extends IEntitySyncService with link and unlink operations, each taking only a
 * UserLessonLinkDto.
 */
using Zalrator.Contracts.Shared;

namespace RenraVel.Services.Sync;

public interface IUserLessonLinkSyncService : IEntitySyncService
{
    Task EnqueueOrUploadLinkAsync(UserLessonLinkDto dto, CancellationToken ct = default);
    Task EnqueueOrUploadUnlinkAsync(UserLessonLinkDto dto, CancellationToken ct = default);
}
