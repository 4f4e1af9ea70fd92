/*
 * Extends IEntitySyncService with a uid-keyed upsert of UserLanguageDto records.
 */
using Zalrator.Contracts.Shared;

namespace RenraVel.Services.Sync;

public interface IUserLanguageSyncService : IEntitySyncService
{
    Task EnqueueUpsertAsync(string uid, UserLanguageDto dto, CancellationToken ct = default);
}
