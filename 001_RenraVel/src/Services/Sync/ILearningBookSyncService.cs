/*
 * Learning book sync contract. Beyond the shared push and pull members, it adds rename, archive
 * and delete entry points, each keyed by lbUid.
 */
using Zalrator.Contracts.Shared;

namespace RenraVel.Services.Sync;
public interface ILearningBookSyncService : IEntitySyncService, IEntitySyncUpload<LearningBookDto>
{
    Task EnqueueOrRenameAsync(string lbUid, LearningBookDto dto, CancellationToken ct = default); 
    Task EnqueueOrSetArchivedAsync(string lbUid, bool isArchived, CancellationToken ct = default); // Pin + Archived
    Task EnqueueOrDeleteAsync(string lbUid, CancellationToken ct = default);                       // Pin + Delete
}
