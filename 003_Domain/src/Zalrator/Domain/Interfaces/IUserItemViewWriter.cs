/*
 * Writes a user's per-item values within a lesson: target chunks, plus native chunks or native
 * text per language. Each call takes an isOverride flag as its first argument.
 */
namespace Zalrator.Domain.Interfaces;

public interface IUserItemViewWriter
{
    Task SetTargetChunksAsync(bool isOverride, string userId, string lessonUid, string itemUid, string chunks, CancellationToken ct = default);
    Task SetNativeChunksAsync(bool isOverride, string userId, string lessonUid, string itemUid, string lang, string chunks, CancellationToken ct = default);
    Task SetNativeAsync(bool isOverride, string userId, string lessonUid, string itemUid, string lang, string native, CancellationToken ct = default);
}
