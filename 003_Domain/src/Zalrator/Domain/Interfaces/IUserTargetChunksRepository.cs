/*
 * Stores per-user target chunk strings keyed by user and item, with no language key. Upsert also
 * records the lesson uid, and the synced time is set separately.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Zalrator.Domain.Interfaces;

public interface IUserTargetChunksRepository
{
    Task<string?> GetAsync(string userId, string itemUid, CancellationToken ct = default);
    Task UpsertAsync(string userId, string lessonUid, string itemUid, string chunks, CancellationToken ct = default);
    Task UpdateSyncedAtAsync(string userId, string itemUid, DateTime syncedAt, CancellationToken ct = default);
}
