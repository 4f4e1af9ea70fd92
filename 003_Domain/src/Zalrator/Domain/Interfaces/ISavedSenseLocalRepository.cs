/*
 * A local store for saved senses: entries are upserted, loaded in pending batches of the requested
 * size, then marked synced by dedup key.
 */
using Zalrator.Domain.Entities;

namespace Zalrator.Domain.Interfaces;

public interface ISavedSenseLocalRepository
{
    Task UpsertLocalAsync(SavedSenseLocal e, CancellationToken ct);
    Task<List<SavedSenseLocal>> LoadPendingBatchAsync(int take, CancellationToken ct);
    Task MarkSyncedAsync(IEnumerable<string> dedupKeys, DateTime syncedAt, CancellationToken ct);
}
