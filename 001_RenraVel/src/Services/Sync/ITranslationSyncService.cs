namespace RenraVel.Services.Sync;

/// <summary>
/// Sync service for translations: pulls them per lesson (scope "userId|lessonUid").
/// </summary>
public interface ITranslationSyncService : IEntitySyncService
{
}
