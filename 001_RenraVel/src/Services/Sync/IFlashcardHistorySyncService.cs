namespace RenraVel.Services.Sync;

/// <summary>
/// Sync service for flashcard review history: pulls server changes; nothing is uploaded.
/// </summary>
public interface IFlashcardHistorySyncService : IEntitySyncService
{
}
