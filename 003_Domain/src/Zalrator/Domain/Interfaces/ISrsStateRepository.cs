/*
 * Stores SRS review state per user, addressed by source table plus source id, with a source root
 * id that groups rows. Writes come singly, as ranges or as read-only batches. A local sync loop
 * reads unsynced rows with LoadPendingBatchAsync and stamps the sent ones through MarkSyncedAsync.
 * Reads return rows, string-keyed maps, due source ids, per-prompt grades by root id, and rows
 * changed since a time.
 */
using Zalrator.Domain.Entities;
using Zalrator.Domain.ReadModels;
using System.Threading.Tasks;

namespace Zalrator.Domain.Interfaces;

public interface ISrsStateRepository
{
    Task UpsertRangeAsync(IEnumerable<SrsState> entities, CancellationToken ct = default);
    Task<SrsState> UpsertAsync(SrsState state, CancellationToken ct = default);
    Task UpsertBatchAsync(IReadOnlyList<SrsState> dtos, CancellationToken ct);
    // 로컬의 미동기화 대상(IsSynced=0) 일정량(take)
    Task<List<SrsState>> LoadPendingBatchAsync(int take, CancellationToken ct = default);
    // 성공적으로 보낸 항목의 (UserId, SourceTable, SourceId) 목록에 대해 SyncedAt 채우기
    Task MarkSyncedAsync(IEnumerable<string> keys, DateTime syncedAtUtc, CancellationToken ct = default);
    Task<List<SrsState>> GetByRootIdAsync(string userId, string sourceTable, string sourceRootId, CancellationToken ct = default);
    Task<List<SrsPromptGradeDto>> GetPromptGradesByRootIdsAsync(string userId, string sourceTable, IEnumerable<string> sourceRootIds, CancellationToken ct = default);
    /// <summary>
    /// Declares a non-nullable SrsState result, so the signature gives callers no null case to
    /// handle for a missing key.
    /// </summary>
    Task<SrsState> GetAsync(string userId, string sourceTable, string sourceId, CancellationToken ct = default);
    /// <summary>
    /// The caller passes nowUtc, so the caller chooses the instant that due status is measured
    /// against; a test can pass a fixed time.
    /// </summary>
    Task<List<string>> GetDueSourceIdsAsync(string userId, string sourceTable, DateTime nowUtc, CancellationToken ct = default);
    Task<Dictionary<string, SrsState>> GetMapAsync(string userId, string sourceTable, IEnumerable<LearningItem> items, CancellationToken ct = default);
    Task<Dictionary<string, SrsState>> GetMapBySourceIdsAsync(string userId, string sourceTable, IEnumerable<string> sourceIds, CancellationToken ct = default);
    Task<Dictionary<string, FsrsGrade>> GetGradesAsync(string userId, string sourceTable, IEnumerable<string> termKeys, CancellationToken ct);
    /// <summary>
    /// A null since is allowed by the signature, which sets this apart from callers that always
    /// have a prior sync time.
    /// </summary>
    Task<List<SrsState>> GetChangedListAsync(string userId, DateTime? since, CancellationToken ct = default);
    Task<List<SrsState>> GetBySourceRootIdsAsync(string userId, string sourceTable, IEnumerable<string> sourceRootIds, CancellationToken ct = default);
    Task<Dictionary<string, SrsState>> GetLatestMapBySourceIdsAsync(string userId, string sourceTable, IEnumerable<string> sourceIds, CancellationToken ct = default);
}
