/*
 * Declares per-item official translation storage by language. Plain native text and native chunks
 * are kept under separate get, upsert and synced-time methods. Upserts take user and lesson uids
 * alongside the item uid, while reads take only the item uid and language.
 */
using Zalrator.Domain.Entities;

namespace Zalrator.Domain.Interfaces;
public interface IOfficialTranslationRepository
{
    Task<string> GetNativeAsync(string itemUid, string lang, CancellationToken ct = default);
    Task<string> GetNativeChunksAsync(string itemUid, string lang, CancellationToken ct = default);
    Task UpsertNativeAsync(string userId, string lessonUid, string itemUid, string lang, string native, CancellationToken ct = default);
    Task UpsertNativeChunksAsync(string userId, string lessonUid, string itemUid, string lang, string nativeChunks, CancellationToken ct = default);
    Task UpdateNativeSyncedAtAsync(string userId, string itemUid, string lang, DateTime syncedAt, CancellationToken ct = default);
    Task UpdateNativeChunksSyncedAtAsync(string userId, string itemUid, string lang, DateTime syncedAt, CancellationToken ct = default);
}
