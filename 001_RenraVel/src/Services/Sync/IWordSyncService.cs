namespace RenraVel.Services.Sync;

/// <summary>
/// Sync service for words: pulls server changes; nothing is uploaded.
/// </summary>
public interface IWordSyncService : IEntitySyncService
{
}
