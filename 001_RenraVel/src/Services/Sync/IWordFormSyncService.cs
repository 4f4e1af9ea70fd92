namespace RenraVel.Services.Sync;

/// <summary>
/// Sync service for word forms: pulls server changes; nothing is uploaded.
/// </summary>
public interface IWordFormSyncService : IEntitySyncService
{
}
