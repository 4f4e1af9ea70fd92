/*
 * Stores per-user native chunk strings keyed by user, item and language. Upsert also takes the
 * lesson uid, and the synced time is stamped by a separate call.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Zalrator.Domain.Interfaces;

public interface IUserNativeChunksRepository
{
    Task<string?> GetAsync(string userId, string itemUid, string lang, CancellationToken ct = default);
    Task UpsertAsync(string userId, string lessonUid, string itemUid, string lang, string chunks, CancellationToken ct = default);
    Task UpdateSyncedAtAsync(string userId, string itemUid, string lang, DateTime syncedAt, CancellationToken ct = default);
}
