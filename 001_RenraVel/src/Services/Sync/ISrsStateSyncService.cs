namespace RenraVel.Services.Sync;

/// <summary>
/// Sync service for SRS states: pulls server changes; nothing is uploaded.
/// </summary>
public interface ISrsStateSyncService : IEntitySyncService
{
}
