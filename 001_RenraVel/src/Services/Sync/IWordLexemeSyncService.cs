namespace RenraVel.Services.Sync;

/// <summary>
/// Sync service for word lexemes (headwords): pulls server changes; nothing is uploaded.
/// </summary>
public interface IWordLexemeSyncService : IEntitySyncService
{
}
