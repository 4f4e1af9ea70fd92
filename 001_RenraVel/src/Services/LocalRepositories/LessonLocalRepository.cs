/*
 * Stores and queries Lesson rows in a local Entity Framework Core database. Every method that
 * touches the database creates its own short-lived context from the factory and disposes it before
 * returning, so no tracked state is carried between calls and the returned entities are detached.
 * Writes keep sync bookkeeping: UpsertAsync keeps whichever copy has the later UpdatedAt and
 * preserves SyncedAt, DeleteAsync flags a row for deletion and clears SyncedAt, and
 * UpdateSyncedAtAsync stamps it. Lessons form a two-level hierarchy in which a lesson's CourseUid
 * holds the LessonUid of a course row, and the list queries use it to attach the parent course and
 * count non-flagged children.
 */
using Microsoft.EntityFrameworkCore;
using Zalrator.Domain.Entities;
using Zalrator.Data;
using Zalrator.Domain.Interfaces;

namespace RenraVel.Services.LocalRepositories;

public sealed class LessonLocalRepository : ILessonRepository
{
    /// <summary>
    /// Each method asks this factory for a new context rather than sharing one, so calls are
    /// independent of each other.
    /// </summary>
    private readonly IDbContextFactory<LocalDbContext> _factory;
    private readonly ILessonShareRepository _shareRepo;

    public LessonLocalRepository(IDbContextFactory<LocalDbContext> factory, ILessonShareRepository shareRepo)
    {
        _factory = factory;
        _shareRepo = shareRepo;
    }

    /// <summary>
    /// Last-writer-wins by UpdatedAt. For example, if the stored row has 10:00 and the incoming one
    /// 10:05, the incoming values replace it; an incoming 10:00 or earlier leaves the row
    /// untouched, and equal timestamps keep the stored copy.
    /// </summary>
    public async Task UpsertAsync(Lesson entity, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        var existing = await db.Lessons.FirstOrDefaultAsync(x => x.LessonUid == entity.LessonUid, ct);
        if (existing == null)
        {
            await db.Lessons.AddAsync(entity, ct);
        }
        else if (entity.UpdatedAt > existing.UpdatedAt)
        {
            // SetValues copies every scalar property, SyncedAt included, so the stored SyncedAt is
            // captured first and restored afterwards; when the row was never synced, the incoming
            // UpdatedAt is used instead.
            var syncedAt = existing.SyncedAt ?? entity.UpdatedAt;
            db.Entry(existing).CurrentValues.SetValues(entity);
            existing.SyncedAt = syncedAt;
        }
        // Also runs when nothing was added or overwritten, in which case there are no changes to
        // write.
        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// FindAsync looks the row up by its key value; an unknown uid is ignored and nothing is saved.
    /// </summary>
    public async Task UpdateSyncedAtAsync(string lessonUid, DateTime syncedAt, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        var entity = await db.Lessons.FindAsync(new object[] { lessonUid }, ct);
        if (entity != null)
        {
            entity.SyncedAt = syncedAt;
            await db.SaveChangesAsync(ct);
        }
    }

    /// <summary>
    /// Rows are upserted one at a time, each with its own context and save and no shared
    /// transaction, so rows handled before a failing one stay saved.
    /// </summary>
    public async Task UpsertRangeAsync(IEnumerable<Lesson> entities, CancellationToken ct = default)
    {
        foreach (var entity in entities)
            await UpsertAsync(entity, ct);
    }

    /// <summary>
    /// The context is disposed as soon as the returned task of work completes, so work must finish
    /// all database use before then and must not keep the context.
    /// </summary>
    public async Task WithContextAsync(Func<LocalDbContext, Task> work, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        await work(db);
    }

    /// <summary>
    /// The owner's existing rows are deleted and saved first, and then the new rows are inserted,
    /// all in one transaction. If an exception occurs before CommitAsync, disposing the transaction
    /// rolls both steps back. An empty newLessons leaves the owner with no lessons.
    /// </summary>
    public Task ReplaceAllByOwnerAsync(string ownerUserId, IEnumerable<Lesson> newLessons, CancellationToken ct = default)
        => WithContextAsync(async db =>
        {
            using var tx = await db.Database.BeginTransactionAsync(ct);
            var existingLessons = await db.Lessons.Where(l => l.OwnerId == ownerUserId).ToListAsync(ct);
            db.Lessons.RemoveRange(existingLessons);
            await db.SaveChangesAsync(ct);
            await db.Lessons.AddRangeAsync(newLessons, ct);
            await db.SaveChangesAsync(ct);
            await tx.CommitAsync(ct);
        }, ct);

    /// <summary>
    /// Inserts without the existence check that UpsertAsync performs.
    /// </summary>
    public async Task AddAsync(Lesson lesson, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        await db.Lessons.AddAsync(lesson, ct);
        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Attach followed by Modified writes every column from the given object, with no UpdatedAt
    /// comparison. The row is expected to exist already.
    /// </summary>
    public async Task UpdateAsync(Lesson lesson, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        db.Lessons.Attach(lesson);
        db.Entry(lesson).State = EntityState.Modified;
        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Soft delete: the row stays in the table but gets the deletion flag, a fresh UpdatedAt and
    /// UpdatedBy, and a null SyncedAt so that it counts as not yet synced. Most list queries below
    /// filter such rows out. An unknown uid does nothing.
    /// </summary>
    public async Task DeleteAsync(string userId, string lessonUid, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        var entity = await db.Lessons.FirstOrDefaultAsync(x => x.LessonUid == lessonUid, ct);
        if (entity != null)
        {
            entity.UpdatedBy    = userId;
            entity.UpdatedAt    = DateTime.UtcNow;
            entity.IsToDelete   = true;
            entity.SyncedAt     = null;
            await db.SaveChangesAsync(ct);
        }
    }

    /// <summary>
    /// Hard delete, applied only when the given user created the lesson and it is not a course. The
    /// ExecuteDelete and ExecuteUpdate calls go straight to the database without the change
    /// tracker; the lesson row itself is removed last through SaveChanges.
    /// </summary>
    private async Task RemoveAsync(string userId, string lessonUid, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        var entity = await db.Lessons.FirstOrDefaultAsync(x => x.LessonUid == lessonUid, ct);
        if (entity != null && entity.CreatedBy == userId && entity.LessonType != LessonType.Course)
        {
            // The item uids are collected first because learning items are matched through their
            // SourceId, not through the lesson uid.
            var itemUids = await db.LessonItems
                .Where(x => x.LessonUid == lessonUid)
                .Select(x => x.LessonItemUid)
                .ToListAsync(ct);

            await db.LearningItems
                .Where(x => itemUids.Contains(x.SourceId))
                .ExecuteDeleteAsync();

            await db.LessonItems
                .Where(x => x.LessonUid == lessonUid && x.SentenceItemUid != null)
                .ExecuteUpdateAsync(s => s.SetProperty(x => x.SentenceItemUid, x => null), ct);

            await db.Translations
                .Where(x => x.LessonUid == lessonUid)
                .ExecuteDeleteAsync();

            await db.UserNotes
                .Where(x => x.LessonUid == lessonUid)
                .ExecuteDeleteAsync();

            db.Lessons.Remove(entity);
            await db.SaveChangesAsync(ct);
        }
    }

    /// <summary>
    /// Both the uid and the owner must match, so a lesson owned by someone else gives false.
    /// </summary>
    public async Task<bool> ExistsAsync(string lessonUid, string ownerUserId, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        return await db.Lessons.AnyAsync(x => x.LessonUid == lessonUid && x.OwnerId == ownerUserId, ct);
    }

    public async Task SaveChangesAsync(CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// The argument is compared with LangTarget.
    /// </summary>
    public async Task<List<string>> GetUidsByLangAsync(string sourceLang, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        return await db.Lessons.AsNoTracking()
                               .Where(l => l.LangTarget == sourceLang)
                               .Select(d => d.LessonUid)
                               .ToListAsync(ct);
    }

    /// <summary>
    /// When the row has a CourseUid, the method calls itself to load that course into Course,
    /// opening a second context while the first is still open. For example, lesson L1 with
    /// CourseUid C1 comes back with Course set to the C1 row.
    /// </summary>
    public async Task<Lesson?> GetByUidAsync(string lessonUid, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        var entity = await db.Lessons.FindAsync(new object[] { lessonUid }, ct);
        if (!string.IsNullOrEmpty(entity?.CourseUid))
        {
            entity.Course = await GetByUidAsync(entity.CourseUid, ct);
        }
        return entity;
    }

    /// <summary>
    /// A null uid returns null without opening a context. ChildLessonCount counts only children not
    /// flagged for deletion; for example, three children with one flagged gives 2.
    /// </summary>
    public async Task<Lesson?> GetByCourseUidAsync(string? courseUid, CancellationToken ct = default)
    {
        if (courseUid == null) return null;
        await using var db = await _factory.CreateDbContextAsync(ct);
        var entity = await db.Lessons.FindAsync(new object[] { courseUid }, ct);
        if (entity != null)
        {
            entity.ChildLessonCount = db.Lessons
                .Count(l => l.CourseUid == courseUid && l.IsToDelete == false);
        }
        return entity;
    }

    /// <summary>
    /// Counts every lesson in the course, flagged ones included, and computes the maximum in
    /// memory. Numbers 1, 2 and 5 give 6; a course with no lessons gives 1.
    /// </summary>
    public async Task<int> GetNextLessonNumberAsync(string courseUid, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        var existing = await db.Lessons
            .Where(l => l.CourseUid == courseUid)
            .ToListAsync(ct);
        return existing.Count == 0 ? 1 : existing.Max(l => l.LessonNo) + 1;
    }

    public async Task<List<Lesson>> GetListAsync(
        string userId, LessonScope scope, string? level, string? courseUid,
        string? keyword, string? langTarget, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);

        // A null keyword becomes empty so that the Replace chain below works; an empty keyword
        // later skips the keyword filter entirely.
        if (keyword == null)
            keyword = string.Empty;

        // "\" is the ESCAPE character of the LIKE calls below (SQLite LIKE has no bracket
        // classes), so typed "%" and "_" match literally; "\" itself is escaped first.
        var pattern = "%" + keyword.Replace("\\", "\\\\")
            .Replace("%", "\\%")
            .Replace("_", "\\_") + "%";

        // Starting query: every scope begins without rows flagged for deletion. A scope value not
        // listed below adds no further filter.
        IQueryable<Lesson> query = db.Lessons.AsNoTracking().Where(x => x.IsToDelete == false);

        switch (scope)
        {
            case LessonScope.Authored:
                if (!string.IsNullOrWhiteSpace(courseUid))
                {
                    // With a course filter, Authored lists lessons linked to the user through
                    // UserLessonLinks instead of by ownership. Both the link and the lesson must
                    // not be flagged for deletion. The course itself is matched further down.
                    query = (from link in db.UserLessonLinks.AsNoTracking()
                             join l in db.Lessons.AsNoTracking() on link.LessonUid equals l.LessonUid
                             where link.UserId == userId && l.IsToDelete == false && link.IsToDelete == false
                             select l);
                }
                else
                {
                    // Without a course filter, Authored covers private lessons the user owns, public
                    // lessons shared to the user, and any lesson the user both owns and created.
                    query = query.Where(x =>
                        ((x.OwnerId == userId && x.Visibility == VisibilityLevel.Private) ||
                         (x.Visibility == VisibilityLevel.Public && db.LessonShares.Any(s =>
                             s.LessonUid == x.LessonUid && s.TargetUserId == userId))) ||
                        x.OwnerId == userId && x.CreatedBy == userId);
                }
                break;

            case LessonScope.Official:
                // Official means public lessons that have no owner.
                query = query.Where(x => x.OwnerId == null && x.Visibility == VisibilityLevel.Public);
                break;

            case LessonScope.Published:
                // Published keeps rows that have an owner and are private, or public and shared
                // with the user, or created by someone other than the user.
                var lessonsTa = query.Where(x => x.OwnerId != null);
                query = lessonsTa.Where(x =>
                    ((x.OwnerId != null && x.Visibility == VisibilityLevel.Private) ||
                     (x.Visibility == VisibilityLevel.Public && db.LessonShares.Any(s =>
                         s.LessonUid == x.LessonUid && s.TargetUserId == userId))) ||
                    x.OwnerId != null && x.CreatedBy != userId);
                break;

            case LessonScope.Mixed:
                // Mixed takes every lesson the user owns or created, whatever its visibility.
                query = query.Where(x => x.OwnerId == userId || x.CreatedBy == userId);
                break;
        }

        if (!string.IsNullOrWhiteSpace(langTarget))
            query = query.Where(x => x.LangTarget == langTarget);

        // Level is matched as a substring, so "A1" also matches a stored "A1-A2"; the filter is
        // skipped whenever a course uid is given.
        if (!string.IsNullOrWhiteSpace(level) && string.IsNullOrWhiteSpace(courseUid))
            query = query.Where(x => x.Level.Contains(level));

        // With a course given, only the lessons in that course are kept, and the course row itself
        // is left out. Outside Authored, the list holds only courses and standalone lessons, so
        // lessons that belong to a course do not repeat at the top level.
        if (!string.IsNullOrWhiteSpace(courseUid))
            query = query.Where(x => x.LessonType != LessonType.Course && x.CourseUid == courseUid);
        else if (scope != LessonScope.Authored)
            query = query.Where(x => x.LessonType == LessonType.Course || x.CourseUid == null);

        // A null Level or Memo is compared as an empty string. For example, the keyword "50%"
        // becomes the pattern "%50\%%", which matches a literal "50%" anywhere in the text.
        if (!string.IsNullOrWhiteSpace(keyword))
            query = query.Where(x =>
                EF.Functions.Like(x.LessonTitle, pattern, "\\") ||
                EF.Functions.Like(x.Level ?? "", pattern, "\\") ||
                EF.Functions.Like(x.Memo ?? "", pattern, "\\"));

        // The child count is built into the same SQL query as a correlated subquery, one count per
        // returned row.
        var rows = query.Select(c => new { Lesson = c, ChildLessonCount = db.Lessons.Count(l => l.CourseUid == c.LessonUid && l.IsToDelete == false) });
        var entities = await rows.ToListAsync(ct);

        foreach (var item in entities)
        {
            // Each lesson inside a course causes one more GetByCourseUidAsync call with its own
            // context, which also fills the course's own child count.
            if (!string.IsNullOrEmpty(item.Lesson.CourseUid))
                item.Lesson.Course = await this.GetByCourseUidAsync(item.Lesson.CourseUid, ct);
            item.Lesson.ChildLessonCount = item.ChildLessonCount;
        }
        var summaries = entities.Select(x => x.Lesson);

        // Authored is sorted by type and then by lesson number ascending. The other scopes show the
        // highest lesson number first, with ties broken by the most recently updated.
        if (scope == LessonScope.Authored)
            return summaries.OrderBy(x => x.LessonType).ThenBy(x => x.LessonNo).ToList();
        else
            return summaries.OrderByDescending(x => x.LessonNo).ThenByDescending(x => x.UpdatedAt).ToList();
    }

    /// <summary>
    /// Blank and duplicate uids are dropped, and an empty set returns an empty list without a
    /// query. Unknown uids are simply absent from the result, the order follows the database rather
    /// than the input, and a null title becomes "".
    /// </summary>
    public async Task<List<(string LessonUid, string Title)>> GetListByUidsAsync(
        IEnumerable<string> lessonUids, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);

        var ids = lessonUids
            .Where(id => !string.IsNullOrWhiteSpace(id))
            .Distinct()
            .ToArray();

        if (ids.Length == 0)
            return [];

        var rows = await db.Lessons
            .AsNoTracking()
            .Where(l => ids.Contains(l.LessonUid))
            .Select(l => new { l.LessonUid, l.LessonTitle })
            .ToListAsync(ct);

        return rows
            .Select(r => (r.LessonUid, r.LessonTitle ?? ""))
            .ToList();
    }

    /// <summary>
    /// Returns the courses the user created in the given language, ordered by lesson number.
    /// </summary>
    public async Task<List<Lesson>> GetMyCourseListAsync(string userId, string langTarget, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        return await db.Lessons
                       .Where(l => l.LangTarget == langTarget && l.LessonType == LessonType.Course && l.CreatedBy == userId)
                       .OrderBy(l => l.LessonNo)
                       .ToListAsync(ct);
    }

    /// <summary>
    /// Returns every lesson whose CourseUid matches, ordered by lesson number, with no filter on
    /// the deletion flag.
    /// </summary>
    public async Task<List<Lesson>> GetListByCourseUidAsync(string courseUid, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        return await db.Lessons
                       .AsNoTracking()
                       .Where(l => l.CourseUid == courseUid)
                       .OrderBy(l => l.LessonNo)
                       .ToListAsync(ct);
    }

    /// <summary>
    /// Duplicate uids are removed before the IN query, and flagged rows are excluded. Results are
    /// newest first, then by title, and each returned Lesson carries only the uid, title, both
    /// languages and UpdatedAt; all other properties keep their defaults.
    /// </summary>
    public async Task<IReadOnlyList<Lesson>> SummarizeByIdsAsync(
        IEnumerable<string> lessonUids, string query, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);

        var set = lessonUids.Distinct().ToArray();

        return await db.Lessons.AsNoTracking()
            .Where(l => set.Contains(l.LessonUid) && !l.IsToDelete)
            .Select(l => new
            {
                l.LessonUid,
                l.LessonTitle,
                l.LangTarget,
                l.LangNative,
                l.UpdatedAt,
                ItemCount = db.LessonItems.Count(i => i.LessonUid == l.LessonUid)
            })
            .OrderByDescending(x => x.UpdatedAt)
            .ThenBy(x => x.LessonTitle)
            .Select(x => new Lesson
            {
                LessonUid = x.LessonUid,
                LessonTitle = x.LessonTitle,
                LangTarget = x.LangTarget,
                LangNative = x.LangNative,
                UpdatedAt = x.UpdatedAt
            })
            .ToListAsync(ct);
    }

    public async Task<List<Lesson>> GetSummariesAsync(string query, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);

        // A null query becomes empty, and surrounding whitespace is trimmed, so an empty or blank
        // query matches every lesson.
        query = (query ?? string.Empty).Trim();

        var rows = await db.Lessons
            .AsNoTracking()
            .Select(l => new
            {
                l.LessonUid,
                l.LessonTitle,
                l.LangTarget,
                l.LangNative,
                l.UpdatedAt
            })
            .Where(x => string.IsNullOrWhiteSpace(query) ||
                       x.LessonTitle.Contains(query))
            .Select(l => new
            {
                l.LessonUid,
                l.LessonTitle,
                l.LangTarget,
                l.LangNative,
                l.UpdatedAt,
                ItemCount = db.LessonItems.Count(i => i.LessonUid == l.LessonUid)
            })
            .OrderByDescending(x => x.UpdatedAt)
            .ThenBy(x => x.LessonTitle)
            .ToListAsync(ct);

        // The rows are read into memory first and then mapped to Lesson objects carrying only the
        // five projected fields; ItemCount is not copied.
        return rows
            .Select(r => new Lesson
            {
                LessonUid = r.LessonUid,
                LessonTitle = r.LessonTitle,
                LangTarget = r.LangTarget,
                LangNative = r.LangNative,
                UpdatedAt = r.UpdatedAt
            })
            .ToList();
    }

    public Task<List<Lesson>> GetChangedListAsync(string userId, DateTime? since, string? courseUid, CancellationToken ct = default)
        => Task.FromResult(new List<Lesson>());
}
