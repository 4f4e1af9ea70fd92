/*
 * Stores flashcard review history rows in a local Entity Framework Core database and reads them
 * back for syncing and for statistics. Each method creates its own context from the factory and
 * disposes it before returning, so calls share no tracked state, and the entities they return are
 * detached. For syncing, LoadPendingBatchAsync returns the oldest rows whose SyncedAt is null, and
 * MarkSyncedAsync then stamps the given UIDs so those rows are not picked up again. The statistics
 * methods filter by user and an inclusive CreatedAt range, and can also filter by session type.
 * They then group or count by the UTC calendar day of CreatedAt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zalrator.Data;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using Zalrator.Domain.ReadModels;
using Microsoft.EntityFrameworkCore;

namespace RenraVel.Services.LocalRepositories
{
    public sealed partial class FlashcardHistoryLocalRepository : IFlashcardHistoryRepository
    {
        /// <summary>
        /// Used by every method to create a short-lived context, which is disposed at the end of
        /// that method through await using.
        /// </summary>
        private readonly IDbContextFactory<LocalDbContext> _factory;

        public FlashcardHistoryLocalRepository(IDbContextFactory<LocalDbContext> factory)
        {
            _factory = factory;
        }

        public async Task UpsertBatchAsync(
            IReadOnlyList<FlashcardHistory> histories,
            CancellationToken ct)
        {
        }

        public async Task UpsertRangeAsync(
            IEnumerable<FlashcardHistory> entities,
            CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);

            // The input is materialized once because it is read twice: once to collect the UIDs
            // and once in the merge loop.
            var incomingList = entities.ToList();
            // Empty input returns before any query or save runs.
            if (incomingList.Count == 0)
                return;

            // 1) 들어온 HistoryUid 목록
            var incomingUids = incomingList
                .Select(e => e.HistoryUid)
                .Distinct()
                .ToArray();

            // 2) 기존 DB에 있는 히스토리들 로딩
            var existingDict = (await db.FlashcardHistories
                .Where(x => incomingUids.Contains(x.HistoryUid))
                .ToListAsync(ct))
                .ToDictionary(x => x.HistoryUid);

            // 3) Merge 또는 Insert
            foreach (var incoming in incomingList)
            {
                // Rows loaded from existingDict are tracked by this context, so MergeSafe's
                // assignments become updates. If the same stored UID appears twice in the input,
                // both copies are merged in order and the later copy's values win.
                if (existingDict.TryGetValue(incoming.HistoryUid, out var existing))
                {
                    // 같은 UID → UPDATE
                    MergeSafe(existing, incoming);
                }
                else
                {
                    // 새 UID → INSERT
                    await db.FlashcardHistories.AddAsync(incoming, ct);
                }
            }

            // A single save writes all merges and inserts together.
            await db.SaveChangesAsync(ct);
        }

        public async Task<List<FlashcardHistory>> LoadPendingBatchAsync(
            int take,
            CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);

            // Pending means SyncedAt is null. Ordering by CreatedAt returns the oldest rows first,
            // and take caps the batch, so take 50 with 120 pending rows returns the 50 earliest.
            return await db.FlashcardHistories
                .Where(x => x.SyncedAt == null)
                .OrderBy(x => x.CreatedAt)
                .Take(take)
                .ToListAsync(ct);
        }

        public async Task MarkSyncedAsync(
            IEnumerable<string> ids,
            DateTime syncedAtUtc,
            CancellationToken ct = default)
        {
            // The HashSet removes duplicate ids. UIDs with no matching row are simply ignored.
            var idSet = ids.ToHashSet();

            await using var db = await _factory.CreateDbContextAsync(ct);

            var targets = await db.FlashcardHistories
                .Where(x => idSet.Contains(x.HistoryUid))
                .ToListAsync(ct);

            // The targets are tracked, so setting SyncedAt here is persisted by the save below.
            foreach (var item in targets)
            {
                // Every matched row gets the same timestamp.
                item.SyncedAt = syncedAtUtc;
            }

            await db.SaveChangesAsync(ct);
        }

        public async Task AddAsync(
            FlashcardHistory entity,
            CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);

            try
            {
                await db.FlashcardHistories.AddAsync(entity, ct);
                await db.SaveChangesAsync();
            }
            catch (Exception)
            {
                foreach (var entry in db.ChangeTracker.Entries())
                {
                }

                // A bare throw rethrows the original exception with its stack trace intact.
                throw;
            }
        }

        public async Task AddRangeAsync(
            IEnumerable<FlashcardHistory> entities,
            CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);

            // The rows are added as new rows with no lookup of existing UIDs, unlike
            // UpsertRangeAsync.
            await db.FlashcardHistories.AddRangeAsync(entities, ct);
            await db.SaveChangesAsync();
        }

        public async Task<FlashcardHistory?> GetAsync(
            string historyUid,
            CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);

            // Returns null when no row has this UID.
            return await db.FlashcardHistories
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.HistoryUid == historyUid, ct);
        }

        public async Task<IReadOnlyList<FlashcardHistory>> QueryAsync(
            FlashcardHistoryQuery q,
            CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);

            // The user filter is always applied. The optional filters below are added only when
            // their value is non-blank or present.
            IQueryable<FlashcardHistory> query = db.FlashcardHistories
                .AsNoTracking()
                .Where(x => x.UserId == q.UserId);

            if (!string.IsNullOrWhiteSpace(q.SessionType))
                query = query.Where(x => x.SessionType == q.SessionType);

            if (!string.IsNullOrWhiteSpace(q.LearningItemUid))
                query = query.Where(x => x.SourceId == q.LearningItemUid);

            // Both bounds are inclusive, so a row created exactly at FromUtc or ToUtc is included.
            if (q.FromUtc.HasValue)
                query = query.Where(x => x.CreatedAt >= q.FromUtc.Value);

            if (q.ToUtc.HasValue)
                query = query.Where(x => x.CreatedAt <= q.ToUtc.Value);

            // Paging runs newest first. For example, Skip 20 and Take 20 return the 21st to the
            // 40th most recent matching rows.
            return await query
                .OrderByDescending(x => x.CreatedAt)
                .Skip(q.Skip)
                .Take(q.Take)
                .ToListAsync(ct);
        }

        public async Task<IReadOnlyList<FlashcardHistory>> GetByLearningItemAsync(
            string userId,
            string learningItemUid,
            int take = 100,
            CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);

            // The learning item is matched against SourceId. The result is the newest take rows,
            // 100 by default.
            return await db.FlashcardHistories
                .AsNoTracking()
                .Where(x =>
                    x.UserId == userId &&
                    x.SourceId == learningItemUid)
                .OrderByDescending(x => x.CreatedAt)
                .Take(take)
                .ToListAsync(ct);
        }

        public async Task<IReadOnlyList<DailyStatDto>> GetDailyStatsAsync(
            string userId,
            DateTime fromUtc,
            DateTime toUtc,
            string sessionType,
            CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);

            var query = db.FlashcardHistories
                .AsNoTracking()
                .Where(x =>
                    x.UserId == userId &&
                    x.CreatedAt >= fromUtc &&
                    x.CreatedAt <= toUtc);

            if (!string.IsNullOrWhiteSpace(sessionType))
                query = query.Where(x => x.SessionType == sessionType);

            // Each group is one UTC calendar day of CreatedAt, and the groups are returned in
            // ascending order. Null DurationMs counts as 0, and the total is integer-divided by
            // 1000, so 2,500 ms becomes 2 seconds.
            var dailyStat = await query
                .GroupBy(x => DateOnly.FromDateTime(x.CreatedAt))
                .Select(g => new DailyStatDto
                {
                    Day = g.Key,
                    Count = g.Count(),
                    AvgScore = g.Average(h => h.Score),
                    TotalDurationSec = g.Sum(h => h.DurationMs ?? 0) / 1000
                })
                .OrderBy(d => d.Day)
                .ToListAsync(ct);

            return dailyStat;
        }

        public async Task<SummaryDto> GetSummaryAsync(
            string userId,
            DateTime fromUtc,
            DateTime toUtc,
            string sessionType,
            CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);

            IQueryable<FlashcardHistory> query = db.FlashcardHistories
                .AsNoTracking()
                .Where(x =>
                    x.UserId == userId &&
                    x.CreatedAt >= fromUtc &&
                    x.CreatedAt <= toUtc);

            if (!string.IsNullOrWhiteSpace(sessionType))
            {
                query = query.Where(x => x.SessionType == sessionType);
            }

            // All matching rows are loaded into memory because the streak calculation runs in C#.
            var list = await query.ToListAsync(ct);

            // With no rows, a default SummaryDto is returned, so Average is never called on an
            // empty list.
            if (list.Count == 0)
                return new SummaryDto();

            // This counts distinct UTC days. For example, three attempts on one day and one on
            // another give 2.
            var activeDays = list
                .Select(x => DateOnly.FromDateTime(x.CreatedAt))
                .Distinct()
                .Count();

            // The duration sum is truncated to whole seconds after summing, so a total of 1,999 ms
            // gives 1.
            return new SummaryDto
            {
                TotalAttempts = list.Count,
                AvgScore = list.Average(x => x.Score),
                TotalDurationSec = list.Sum(x => x.DurationMs ?? 0) / 1000,
                ActiveDays = activeDays,
                CurrentStreakDays = CalcCurrentStreak(
                    list.Select(x => x.CreatedAt))
            };
        }

        public async Task<ItemProgressDto?> GetItemProgressAsync(
            string userId,
            string learningItemUid,
            CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);

            // Ascending order makes the last element the most recent attempt, which LastScore and
            // LastReviewedUtc rely on.
            var list = await db.FlashcardHistories
                .AsNoTracking()
                .Where(x =>
                    x.UserId == userId &&
                    x.SourceId == learningItemUid)
                .OrderBy(x => x.CreatedAt)
                .ToListAsync(ct);

            // Null, rather than an empty DTO, signals that the item has never been reviewed.
            if (list.Count == 0)
                return null;

            return new ItemProgressDto
            {
                LearningItemUid = learningItemUid,
                Attempts = list.Count,
                AvgScore = list.Average(x => x.Score),
                LastScore = list.Last().Score,
                LastReviewedUtc = list.Last().CreatedAt
            };
        }

        /// <summary>
        /// Counts consecutive UTC days with activity, ending today or yesterday.
        /// </summary>
        private static int CalcCurrentStreak(IEnumerable<DateTime> timestampsUtc)
        {
            // Days are deduplicated and sorted newest first, so the walk below sees each day once.
            var days = timestampsUtc
                .Select(d => DateOnly.FromDateTime(d))
                .Distinct()
                .OrderByDescending(d => d)
                .ToList();

            if (days.Count == 0)
                return 0;

            // Today is taken in UTC, matching how the timestamps are converted to days.
            var today = DateOnly.FromDateTime(DateTime.UtcNow);
            int streak = 0;
            // The streak stays alive only if the latest active day is today or yesterday.
            // Otherwise it is already broken and the result is 0.
            DateOnly? cursor = days[0] == today
                ? today
                : days[0] == today.AddDays(-1)
                    ? today.AddDays(-1)
                    : null;

            if (cursor is null)
                return 0;

            var cur = cursor.Value;

            // Each day equal to cur adds one and moves cur back a day, and the first gap stops the
            // walk. For example, if today is the 10th and the active days are 10, 9, 8 and 6, the
            // walk counts 10, 9 and 8, and the result is 3. If the latest day is the 9th instead,
            // the count starts from the 9th.
            foreach (var d in days)
            {
                if (d == cur)
                {
                    streak++;
                    cur = cur.AddDays(-1);
                }
                else if (d < cur)
                {
                    break;
                }
            }

            return streak;
        }

        /// <summary>
        /// Copies an incoming copy of a stored history row onto the tracked row. The key and
        /// CreatedAt stay; a null in the incoming row keeps the stored value.
        /// </summary>
        private static void MergeSafe(FlashcardHistory existing, FlashcardHistory incoming)
        {
            existing.UserId = incoming.UserId ?? existing.UserId;
            existing.SourceTable = incoming.SourceTable ?? existing.SourceTable;
            existing.SourceRootId = incoming.SourceRootId ?? existing.SourceRootId;
            existing.SourceId = incoming.SourceId ?? existing.SourceId;
            existing.SessionType = incoming.SessionType ?? existing.SessionType;

            // These fields are copied without a null check, so the incoming values always replace
            // the stored ones.
            existing.Grade = incoming.Grade;
            existing.PromptMask = incoming.PromptMask;
            existing.AnswerMask = incoming.AnswerMask;

            existing.PromptMs = incoming.PromptMs ?? existing.PromptMs;
            existing.AnswerMs = incoming.AnswerMs ?? existing.AnswerMs;
            existing.DurationMs = incoming.DurationMs ?? existing.DurationMs;
            // A null incoming Score keeps the stored score.
            existing.Score = incoming.Score ?? existing.Score;

            existing.Algorithm = incoming.Algorithm ?? existing.Algorithm;
            existing.AlgoVersion = incoming.AlgoVersion ?? existing.AlgoVersion;
            existing.StateBeforeJson = incoming.StateBeforeJson ?? existing.StateBeforeJson;
            existing.StateAfterJson = incoming.StateAfterJson ?? existing.StateAfterJson;

            existing.IsToDelete = incoming.IsToDelete;
            // A null incoming SyncedAt leaves a row that is already stamped as synced, so it does
            // not reappear in LoadPendingBatchAsync.
            existing.SyncedAt = incoming.SyncedAt ?? existing.SyncedAt;
            existing.CreatedBy = incoming.CreatedBy ?? existing.CreatedBy;
            existing.UpdatedBy = incoming.UpdatedBy ?? existing.UpdatedBy;
            // UpdatedAt is taken from the incoming row as is, with no null fallback.
            existing.UpdatedAt = incoming.UpdatedAt;
        }

        public async Task<List<FlashcardHistory>> GetChangedListAsync(string userId, DateTime? since, CancellationToken ct = default)
        {
            return await Task.FromResult(new List<FlashcardHistory>());
        }
    }
}
