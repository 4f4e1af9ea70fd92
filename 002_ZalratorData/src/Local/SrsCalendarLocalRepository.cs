/*
 * Reads calendar rows of review and due counts from the srs_state table in a SQLite database
 * through EF Core raw SQL, at two scopes: every state of items in one learning book, and the
 * states of a single source root. Each method opens its own context from the factory and disposes
 * it when done. Both queries union rows selected by LastReviewedAt with rows selected by DueAt,
 * tag them LAST or DUE, and spread them into columns by PromptMask value 2, 32 or 1, mapped to
 * target, native and audio.
 */
using Zalrator.Contracts.Shared;
using Zalrator.Data.Interfaces;
using Microsoft.EntityFrameworkCore;
using Microsoft.Data.Sqlite;


namespace Zalrator.Data.Local;

public sealed class SrsCalendarLocalRepository : ISrsCalendarRepository
{
    /// <summary>
    /// A factory rather than a shared context, so each call gets its own short-lived context.
    /// </summary>
    private readonly IDbContextFactory<LocalDbContext> _factory;

    public SrsCalendarLocalRepository(
        IDbContextFactory<LocalDbContext> factory)
    {
        _factory = factory;
    }

    /// <summary>
    /// LearningBook 粒度
    /// </summary>
    public async Task<List<SrsCalendarDayInfo>> GetByLearningBookAsync(
        string userId,
        string learningBookUid,
        DateTime monthStart,
        DateTime monthEnd,
        CancellationToken ct = default)
    {
        // The context stays alive until ToListAsync has finished and is disposed when the method
        // returns.
        await using LocalDbContext db = await _factory.CreateDbContextAsync(ct);

        // The month window is half-open, monthStart inclusive and monthEnd exclusive, and date()
        // drops the time so rows group by calendar day. A PromptMask other than 2, 32 or 1 adds
        // nothing, yet a day holding only such rows still yields a row of zeros. Grade columns are
        // fixed at 0 at this scope. A state with both times in range counts once in each half;
        // e.g. two mask-2 states reviewed on one day plus one mask-1 state due that day give
        // LastTargetCount 2 and DueAudioCount 1 on a single row.
        const string sql = """
WITH x AS (
    SELECT
        date(s.LastReviewedAt) AS Day,
        s.PromptMask,
        'LAST' AS Kind
    FROM srs_state s
    INNER JOIN learning_item li
        ON li.LearningItemUid = s.SourceRootId
    WHERE s.UserId = @userId
      AND li.LBUid = @learningBookUid
      AND s.LastReviewedAt >= @monthStart
      AND s.LastReviewedAt < @monthEnd

    UNION ALL

    SELECT
        date(s.DueAt) AS Day,
        s.PromptMask,
        'DUE' AS Kind
    FROM srs_state s
    INNER JOIN learning_item li
        ON li.LearningItemUid = s.SourceRootId
    WHERE s.UserId = @userId
      AND li.LBUid = @learningBookUid
      AND s.DueAt >= @monthStart
      AND s.DueAt < @monthEnd
)
SELECT
    Day AS Date,

    SUM(CASE WHEN Kind = 'LAST' AND PromptMask = 2  THEN 1 ELSE 0 END) AS LastTargetCount,
    SUM(CASE WHEN Kind = 'LAST' AND PromptMask = 32  THEN 1 ELSE 0 END) AS LastNativeCount,
    SUM(CASE WHEN Kind = 'LAST' AND PromptMask = 1 THEN 1 ELSE 0 END) AS LastAudioCount,

    SUM(CASE WHEN Kind = 'DUE' AND PromptMask = 2  THEN 1 ELSE 0 END) AS DueTargetCount,
    SUM(CASE WHEN Kind = 'DUE' AND PromptMask = 32  THEN 1 ELSE 0 END) AS DueNativeCount,
    SUM(CASE WHEN Kind = 'DUE' AND PromptMask = 1 THEN 1 ELSE 0 END) AS DueAudioCount,

    0 AS LastTargetGrade,
    0 AS LastNativeGrade,
    0 AS LastAudioGrade,
    0 AS DueTargetGrade,
    0 AS DueNativeGrade,
    0 AS DueAudioGrade
FROM x
GROUP BY Day
ORDER BY Day;
""";

        // Values are bound as SqliteParameter objects rather than spliced into the SQL text, and
        // SqlQueryRaw maps the column aliases to SrsCalendarDayInfo properties by name.
        return await db.Database
            .SqlQueryRaw<SrsCalendarDayInfo>(
                sql,
                new SqliteParameter("@userId", userId),
                new SqliteParameter("@learningBookUid", learningBookUid),
                new SqliteParameter("@monthStart", monthStart),
                new SqliteParameter("@monthEnd", monthEnd))
            .ToListAsync(ct);
    }

    /// <summary>
    /// Source 粒度（单条 item）
    /// </summary>
    public async Task<List<SrsCalendarDayInfo>> GetBySourceRootAsync(
        string userId,
        string sourceRootId,
        DateTime monthStart,
        DateTime monthEnd,
        CancellationToken ct = default)
    {
        await using LocalDbContext db = await _factory.CreateDbContextAsync(ct);

        // Unlike the book query there is no join and no GROUP BY: each matching state becomes its
        // own row with counts of 1 or 0, and its LastGrade copied into the one grade column that
        // fits its kind and mask, including DUE rows. datetime() keeps the time of day, so Date
        // carries full timestamps, and several rows can share one day.
        const string sql = """
WITH x AS (
    SELECT
        datetime(LastReviewedAt) AS Day,
        PromptMask,
        LastGrade,
        'LAST' AS Kind
    FROM srs_state
    WHERE UserId = @userId
      AND SourceRootId = @sourceRootId
      AND LastReviewedAt >= @monthStart
      AND LastReviewedAt < @monthEnd

    UNION ALL

    SELECT
        datetime(DueAt) AS Day,
        PromptMask,
        LastGrade,
        'DUE' AS Kind
    FROM srs_state
    WHERE UserId = @userId
      AND SourceRootId = @sourceRootId
      AND DueAt >= @monthStart
      AND DueAt < @monthEnd
)
SELECT
    Day AS Date,
    CASE WHEN Kind = 'LAST' AND PromptMask = 2  THEN 1 ELSE 0 END AS LastTargetCount,
    CASE WHEN Kind = 'LAST' AND PromptMask = 32  THEN 1 ELSE 0 END AS LastNativeCount,
    CASE WHEN Kind = 'LAST' AND PromptMask = 1 THEN 1 ELSE 0 END AS LastAudioCount,
    CASE WHEN Kind = 'DUE' AND PromptMask = 2  THEN 1 ELSE 0 END AS DueTargetCount,
    CASE WHEN Kind = 'DUE' AND PromptMask = 32  THEN 1 ELSE 0 END AS DueNativeCount,
    CASE WHEN Kind = 'DUE' AND PromptMask = 1 THEN 1 ELSE 0 END AS DueAudioCount,

    CASE WHEN Kind = 'LAST' AND PromptMask = 2 THEN LastGrade ELSE 0 END AS LastTargetGrade,
    CASE WHEN Kind = 'LAST' AND PromptMask = 32 THEN LastGrade ELSE 0 END AS LastNativeGrade,
    CASE WHEN Kind = 'LAST' AND PromptMask = 1 THEN LastGrade ELSE 0 END AS LastAudioGrade,
    CASE WHEN Kind = 'DUE' AND PromptMask = 2 THEN LastGrade ELSE 0 END AS DueTargetGrade,
    CASE WHEN Kind = 'DUE' AND PromptMask = 32 THEN LastGrade ELSE 0 END AS DueNativeGrade,
    CASE WHEN Kind = 'DUE' AND PromptMask = 1 THEN LastGrade ELSE 0 END AS DueAudioGrade

FROM x
ORDER BY Day;
""";

        return await db.Database
            .SqlQueryRaw<SrsCalendarDayInfo>(
                sql,
                new SqliteParameter("@userId", userId),
                new SqliteParameter("@sourceRootId", sourceRootId),
                new SqliteParameter("@monthStart", monthStart),
                new SqliteParameter("@monthEnd", monthEnd))
            .ToListAsync(ct);
    }
}
