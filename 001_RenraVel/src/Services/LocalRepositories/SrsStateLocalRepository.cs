/*
 * Stores and reads per-user spaced-repetition card state in a local database, where one card is
 * matched by the triple of UserId, SourceTable and SourceId. Each method that touches the database
 * creates its own short-lived context from the injected factory and disposes it on return, so no
 * tracked entity outlives a call. Both upsert methods run NormalizeSrsState before saving, which
 * clamps stability, difficulty and counters and fills missing masks from the SourceId. Several
 * map-building reads collapse duplicate rows for one key in memory, keeping the row with the
 * latest UpdatedAt. Rows awaiting upload are found by a null SyncedAt and are stamped later by
 * MarkSyncedAsync.
 */
using Zalrator.Data;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using Zalrator.Domain.ReadModels;
using Microsoft.EntityFrameworkCore;

namespace RenraVel.Services.LocalRepositories;

public class SrsStateLocalRepository : ISrsStateRepository
{
    /// <summary>
    /// A context is created from this factory on every call rather than held as one shared context,
    /// so concurrent calls never share change tracking.
    /// </summary>
    private readonly IDbContextFactory<LocalDbContext> _factory;

    public SrsStateLocalRepository(IDbContextFactory<LocalDbContext> factory)
    {
        _factory = factory;
    }

    public async Task UpsertRangeAsync(IEnumerable<SrsState> entities, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        
        // Materialized once because the sequence is read twice: once to collect the user ids and
        // once in the loop below.
        var list = entities.ToList();
        // One query loads every row of the involved users; matching on the full triple then
        // happens in memory, which avoids a lookup per entity.
        var userIds = list.Select(x => x.UserId).Distinct().ToArray();
        
        // Read without tracking, so calling Update on the incoming entity below cannot clash with
        // an already tracked instance that has the same key.
        var existed = await db.SrsStates.AsNoTracking()
            .Where(x => userIds.Contains(x.UserId))
            .ToListAsync(ct);
        
        // Keyed by UserId, SourceTable and SourceId. Rows on disk that share a triple collapse
        // to a single entry.
        var dict = existed
            .GroupBy(x => new { x.UserId, x.SourceTable, x.SourceId })
            .ToDictionary(g => g.Key, g => g.First());

        // The dictionary is not extended inside the loop, so two incoming entities that share a
        // triple and have no stored row are both added.
        foreach (var e in list)
        {
            // Normalization runs before the key is built, but it never changes UserId, SourceTable
            // or SourceId, so the key is unaffected.
            NormalizeSrsState(e);
            var key = new { e.UserId, e.SourceTable, e.SourceId };
            // A card already stored here keeps its own key (the server's row has another); every
            // other column of the incoming entity overwrites the stored row.
            if (dict.TryGetValue(key, out var stored))
            {
                e.SrsUid = stored.SrsUid;
                db.SrsStates.Update(e);
            }
            else
                await db.SrsStates.AddAsync(e, ct);
        }

        // All inserts and updates from the loop are committed together in a single SaveChanges
        // call.
        await db.SaveChangesAsync(ct);
    }
    /// <summary>
    /// Inserts or updates one card matched by the triple. An insert gets a fresh GUID string as
    /// SrsUid. An update copies only the scheduling and sync columns onto the stored row and leaves
    /// the masks, root id and other columns as they were. Either way the passed-in object is
    /// returned.
    /// </summary>
    public async Task<SrsState> UpsertAsync(SrsState state, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);

        // This is a tracked query, so the property assignments below are detected and saved
        // without calling Update.
        var existing = await db.SrsStates
            .FirstOrDefaultAsync(s =>
                s.UserId == state.UserId &&
                s.SourceTable == state.SourceTable &&
                s.SourceId == state.SourceId,
                ct);

        if (existing is null)
        {
            state.SrsUid = Guid.NewGuid().ToString();
            // A new card with no review time takes CreatedAt; the update path below applies the
            // same fallback.
            state.LastReviewedAt ??= state.CreatedAt;
            NormalizeSrsState(state);
            db.SrsStates.Add(state);
            await db.SaveChangesAsync(ct);
            return state;
        }

        existing.Stability = state.Stability;
        existing.Difficulty = state.Difficulty;
        existing.LastReviewedAt = state.LastReviewedAt ?? state.CreatedAt;
        existing.DueAt = state.DueAt;
        existing.LastGrade = state.LastGrade;
        existing.Reps = state.Reps;
        existing.Lapses = state.Lapses;
        existing.UpdatedAt = state.UpdatedAt;
        existing.SyncedAt = state.SyncedAt;
        // Runs after the copy, so out-of-range incoming values are corrected before saving. For
        // example, an incoming Stability of 0 is stored as 0.1.
        NormalizeSrsState(existing);
        await db.SaveChangesAsync(ct);

        return state;
    }
    public async Task UpsertBatchAsync(IReadOnlyList<SrsState> dtos, CancellationToken ct)
    {
    }
    /// <summary>
    /// Returns at most take unsynced rows across all users, newest UpdatedAt first. A take of zero
    /// yields an empty list.
    /// </summary>
    public async Task<List<SrsState>> LoadPendingBatchAsync(int take, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);

        return await db.SrsStates
            .AsNoTracking()
            .Where(x =>
                // 挑「未同步」
                x.SyncedAt == null
            )
            .OrderByDescending(x => x.UpdatedAt)
            .Take(take)
            .ToListAsync(ct);
    }

    /// <summary>
    /// Changes the state in place and ignores null. Worked cases: Stability NaN becomes 0.1,
    /// Difficulty 12 becomes 5 rather than 10, and Reps -3 becomes 0. A Difficulty of exactly 10 is
    /// kept.
    /// </summary>
    private static void NormalizeSrsState(SrsState? s)
    {
        if (s is null) return;

        // FSRS stability 必須 > 0（你現在 hardcode 0.1，這裡保底）
        if (double.IsNaN(s.Stability) || double.IsInfinity(s.Stability) || s.Stability <= 0)
            s.Stability = 0.1;

        // FSRS difficulty 建議 1..10（保底 5；如果你想不同卡片有初始難度，再用 Seed/hash）
        if (double.IsNaN(s.Difficulty) || double.IsInfinity(s.Difficulty) || s.Difficulty <= 0 || s.Difficulty > 10)
            s.Difficulty = 5;

        // 計數保底
        if (s.Reps < 0) s.Reps = 0;
        if (s.Lapses < 0) s.Lapses = 0;

        // 舊資料 / 空狀態沒有 Mask 時，用 SourceId key 補回來（避免 SQLite 綁 0）
        if (s.PromptMask == 0 || s.AnswerMask == 0)
        {
            // When either mask is zero, both are overwritten from the parsed SourceId, so a
            // nonzero mask paired with a zero one is replaced as well.
            var (_, prompt, answer) = SrsKey.Parse(s.SourceId);
            s.PromptMask = prompt;
            s.AnswerMask = answer;
        }
    }

    /// <summary>
    /// A key may carry a LearningItem: prefix, which is stripped before matching, so
    /// LearningItem:abc and abc mark the same rows. Matching uses SourceId alone, so rows of every
    /// user and source table with that id get the stamp.
    /// </summary>
    public async Task MarkSyncedAsync(IEnumerable<string> keys, DateTime syncedAtUtc, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        var keySet = keys.ToHashSet();
        var sourceIds = keySet
            .Select(k => k.StartsWith("LearningItem:") ? k.Substring("LearningItem:".Length) : k)
            .ToHashSet();
        // This is a tracked query so the stamp below is saved. An empty key set loads no rows and
        // the save writes nothing.
        var list = await db.SrsStates
            .Where(x => sourceIds.Contains(x.SourceId))
            .ToListAsync(ct);
        foreach (var state in list)
        {
            state.SyncedAt = syncedAtUtc;
        }

        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Returns all cards of one root except rows flagged IsToDelete. The rows come back as stored,
    /// without NormalizeSrsState.
    /// </summary>
    public async Task<List<SrsState>> GetByRootIdAsync(
        string userId,
        string sourceTable,
        string sourceRootId,
        CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);

        return await db.SrsStates
            .AsNoTracking()
            .Where(x =>
                x.UserId == userId &&
                x.SourceTable == sourceTable &&
                x.SourceRootId == sourceRootId &&
                !x.IsToDelete)
            .ToListAsync(ct);
    }

    public async Task<List<SrsPromptGradeDto>> GetPromptGradesByRootIdsAsync(
        string userId,
        string sourceTable,
        IEnumerable<string> sourceRootIds,
        CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);

        // Blank and duplicate root ids are dropped; if none remain, the method returns before any
        // query runs.
        var rootIds = sourceRootIds
            .Where(x => !string.IsNullOrWhiteSpace(x))
            .Distinct()
            .ToList();

        if (rootIds.Count == 0)
            return [];

        // 只挑有算過的（LastGrade != None）且 prompt 是單欄位的（例如 prompt==Headword）
        // 這樣 Zh/En 題型就能吃到同一個 root 已有的 FSRS grade
        var rows = await db.SrsStates
            .AsNoTracking()
            .Where(x =>
                x.UserId == userId &&
                x.SourceTable == sourceTable &&
                rootIds.Contains(x.SourceRootId) &&
                !x.IsToDelete &&
                x.LastGrade != null)
            .ToListAsync(ct);

        // Grouping happens in memory after the query. Within a group, rows that have a review time
        // sort first, then the latest review, then the latest UpdatedAt; so a row reviewed
        // yesterday beats one never reviewed but updated today.
        return rows
            .GroupBy(x => new { x.SourceRootId, x.PromptMask })
            .Select(g =>
            {
                // 同 root + 同 promptMask 有多筆（理論上不該，但你們邏輯就是 key = root + promptMask）
                // 防呆：取最後更新的那筆
                var best = g
                    .OrderByDescending(x => x.LastReviewedAt != null)
                    .ThenByDescending(x => x.LastReviewedAt)
                    .ThenByDescending(x => x.UpdatedAt)
                    .First();

                return new SrsPromptGradeDto
                {
                    SourceRootId = best.SourceRootId,
                    PromptMask = best.PromptMask,
                    LastGrade = best.LastGrade,
                    LastReviewedAt = best.LastReviewedAt,
                    UpdatedAt = best.UpdatedAt
                };
            })
            .ToList();
    }


    /// <summary>
    /// Returns the row for the triple with the newest UpdatedAt, or null. The context is disposed
    /// on return, so the CreatedAt fallback and the normalization change only the returned object,
    /// not the database.
    /// </summary>
    public async Task<SrsState?> GetAsync(string userId, string sourceTable, string sourceId, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        var result = await db.SrsStates
            .Where(s => s.UserId == userId && s.SourceTable == sourceTable && s.SourceId == sourceId)
            .OrderByDescending(s => s.UpdatedAt)
            .FirstOrDefaultAsync(ct);
            
        // Replicate old read-fallback: if LastReviewedAt is null, default to CreatedAt
        if (result != null && result.LastReviewedAt is null)
        {
            result.LastReviewedAt = result.CreatedAt;
        }
        NormalizeSrsState(result);

        return result;
    }
    /// <summary>
    /// Only rows whose DueAt is at or before nowUtc qualify, earliest due first. Unlike the
    /// root-based reads, this filter does not check IsToDelete.
    /// </summary>
    public async Task<List<string>> GetDueSourceIdsAsync(string userId, string sourceTable, DateTime nowUtc, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        return await db.SrsStates
            .AsNoTracking()
            .Where(s => s.UserId == userId && s.SourceTable == sourceTable && s.DueAt != null && s.DueAt <= nowUtc)
            .OrderBy(s => s.DueAt)
            .Select(s => s.SourceId)
            .ToListAsync(ct);
    }

    /// <summary>
    /// Items are matched by LearningItemUid against SourceId. Grouping and the dictionary use
    /// ordinal comparison, so ids that differ only in case stay separate keys.
    /// </summary>
    public async Task<Dictionary<string, SrsState>> GetMapAsync(string userId, string sourceTable, IEnumerable<LearningItem> items, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        var itemUids = items.Select(i => i.LearningItemUid).Distinct().ToList();
        
        var rows = await db.SrsStates.AsNoTracking()
            .Where(s => s.UserId == userId && s.SourceTable == sourceTable && itemUids.Contains(s.SourceId))
            .ToListAsync(ct);
            
        // Duplicate SourceIds collapse to the row with the newest UpdatedAt, as in
        // GetLatestMapBySourceIdsAsync.
        return rows
            .GroupBy(r => r.SourceId, StringComparer.Ordinal)
            .ToDictionary(g => g.Key, g => g.OrderByDescending(r => r.UpdatedAt).First(), StringComparer.Ordinal);
    }

    public async Task<Dictionary<string, SrsState>> GetMapBySourceIdsAsync(
        string userId, string sourceTable, IEnumerable<string> sourceIds, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        // Empty input returns before any query. Unlike GetLatestMapBySourceIdsAsync, blank ids are
        // not filtered out and rows flagged IsToDelete are included.
        var ids = sourceIds.Distinct().ToList();
        
        if (ids.Count == 0)
            return new Dictionary<string, SrsState>();

        var rows = await db.SrsStates.AsNoTracking()
            .Where(s => s.UserId == userId && s.SourceTable == sourceTable && ids.Contains(s.SourceId))
            .ToListAsync(ct);
            
        return rows
            .GroupBy(r => r.SourceId, StringComparer.Ordinal)
            .ToDictionary(g => g.Key, g => g.OrderByDescending(r => r.UpdatedAt).First(), StringComparer.Ordinal);
    }

    /// <summary>
    /// Null and None grades are excluded in the query. So when the newest row for an id has no
    /// grade, the id maps to its newest graded row, or is absent if it has none.
    /// </summary>
    public async Task<Dictionary<string, FsrsGrade>> GetGradesAsync(
        string userId,
        string sourceTable,
        IEnumerable<string> termKeys,
        CancellationToken ct)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        var keys = termKeys.Distinct().ToList();
        
        // ✅ 先把 DB row 撈出來（只包含需要欄位）
        if (keys.Count == 0)
            return new Dictionary<string, FsrsGrade>();

        // ✅ userId/sourceTable 建議也一起過濾（比較正確）
        var rows = await db.SrsStates
            .Where(x =>
                x.UserId == userId
                && x.SourceTable == sourceTable
                && keys.Contains(x.SourceId)
                && x.LastGrade != null
                && x.LastGrade != FsrsGrade.None)
            .Select(x => new { x.SourceId, x.LastGrade, x.UpdatedAt })
            .ToListAsync(ct);

        // ✅ 用 LINQ-to-Objects（記憶體）轉成 Dictionary，不會被 EF translate
        return rows
            .Where(r => r.LastGrade.HasValue)
            .GroupBy(r => r.SourceId)
            .ToDictionary(g => g.Key, g => g.OrderByDescending(r => r.UpdatedAt).First().LastGrade!.Value);
    }

    /// <summary>
    /// Returns an empty list without touching the database, whatever the arguments.
    /// </summary>
    public async Task<List<SrsState>> GetChangedListAsync(string userId, DateTime? since, CancellationToken ct = default)
    {
        return await Task.FromResult(new List<SrsState>());
    }

    /// <summary>
    /// Applies the same filter as GetByRootIdAsync across many roots; blank and duplicate root ids
    /// are removed, and an empty remainder returns early.
    /// </summary>
    public async Task<List<SrsState>> GetBySourceRootIdsAsync(
        string userId,
        string sourceTable,
        IEnumerable<string> sourceRootIds,
        CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);

        var rootIds = sourceRootIds
            .Where(x => !string.IsNullOrWhiteSpace(x))
            .Distinct()
            .ToList();

        if (rootIds.Count == 0)
            return [];

        return await db.SrsStates
            .AsNoTracking()
            .Where(x =>
                x.UserId == userId &&
                x.SourceTable == sourceTable &&
                rootIds.Contains(x.SourceRootId) &&
                !x.IsToDelete)
            .ToListAsync(ct);
    }

    /// <summary>
    /// Blank ids and rows flagged IsToDelete are dropped, and among duplicates per SourceId the
    /// newest UpdatedAt wins. GroupBy uses the default string equality, which is ordinal, so it
    /// agrees with the ordinal comparer given to the dictionary.
    /// </summary>
    public async Task<Dictionary<string, SrsState>> GetLatestMapBySourceIdsAsync(
        string userId,
        string sourceTable,
        IEnumerable<string> sourceIds,
        CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);

        var ids = sourceIds
            .Where(x => !string.IsNullOrWhiteSpace(x))
            .Distinct()
            .ToList();

        if (ids.Count == 0)
            return new Dictionary<string, SrsState>();

        var rows = await db.SrsStates
            .AsNoTracking()
            .Where(x =>
                x.UserId == userId &&
                x.SourceTable == sourceTable &&
                ids.Contains(x.SourceId) &&
                !x.IsToDelete)
            .ToListAsync(ct);

        return rows
            .GroupBy(x => x.SourceId)
            .ToDictionary(
                g => g.Key,
                g => g.OrderByDescending(x => x.UpdatedAt).First(),
                StringComparer.Ordinal);
    }

}
