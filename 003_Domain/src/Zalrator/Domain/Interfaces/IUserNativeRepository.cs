/*
 * Stores per-user native text keyed by user, item and language. The lesson uid is given on upsert,
 * and the synced time is stamped through its own call.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Zalrator.Domain.Interfaces;

public interface IUserNativeRepository
{
    Task<string?> GetAsync(string userId, string itemUid, string lang, CancellationToken ct = default);
    Task UpsertAsync(string userId, string lessonUid, string itemUid, string lang, string text, CancellationToken ct = default);
    Task UpdateSyncedAtAsync(string userId, string itemUid, string lang, DateTime syncedAt, CancellationToken ct = default);
}
