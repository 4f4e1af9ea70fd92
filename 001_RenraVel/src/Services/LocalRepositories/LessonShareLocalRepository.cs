/*
 * Stores and queries lesson-share records in a local database through Entity Framework Core. Every
 * method that touches the database creates its own context from the injected factory and disposes
 * it before returning, so no tracked entities carry over between calls. Writes insert rows
 * directly or reconcile incoming shares against rows matched by lesson and target user. Reads
 * return untracked lists, counts or projections, and two of them join shares to lessons filtered
 * by target language and keyword.
 */
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using Zalrator.Domain.ReadModels;
using Zalrator.Data;
using RenraVel.Models;
using Microsoft.EntityFrameworkCore;

namespace RenraVel.Services.LocalRepositories
{
    public class LessonShareLocalRepository : ILessonShareRepository
    {
        /// <summary>
        /// Source of a fresh LocalDbContext per call, so an entity returned by one method is
        /// detached when passed to another.
        /// </summary>
        private readonly IDbContextFactory<LocalDbContext> _factory;
        public LessonShareLocalRepository(IDbContextFactory<LocalDbContext> factory) => _factory = factory;

        public async Task<bool> ExistsAsync(string lessonUid, string ownerUserId, string targetUserId, CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);
            // Matches on owner as well as lesson and target, while the upsert and remove methods
            // below match on lesson and target only.
            return await db.LessonShares
                .AnyAsync(x => x.LessonUid == lessonUid && x.OwnerUserId == ownerUserId && x.TargetUserId == targetUserId, ct);
        }

        public async Task AddAsync(LessonShare share, CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);
            // No existing row is looked up first, so calling this for a pair that already has a
            // row inserts a second row unless the database rejects it.
            await db.LessonShares.AddAsync(share, ct);
            await db.SaveChangesAsync(ct);
        }

        public async Task UpsertAsync(LessonShare share, CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);

            // Owner is not part of the match, so a row created by a different owner for the same
            // lesson and target counts as current.
            var current = await db.LessonShares
                .FirstOrDefaultAsync(u =>
                        u.TargetUserId == share.TargetUserId
                     && u.LessonUid   == share.LessonUid, ct);

	    if (current == null)
	    {
		// The share is inserted as given; unlike UpsertRangeAsync, no missing uid or timestamps
		// are filled in.
		db.LessonShares.Add(share);
	    }
	    else
            {
		// Only the delete flag is copied from the incoming share. Other fields, such as
		// OwnerUserId, stay as stored, and UpdatedAt gets the current time rather than the
		// incoming value.
		current.IsToDelete = share.IsToDelete;
		current.UpdatedAt = DateTime.UtcNow;
	    }
		
            await db.SaveChangesAsync(ct);

        }

        public async Task UpsertRangeAsync(IEnumerable<LessonShare> shares, CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);

            // Each share costs one query, and everything is saved once at the end. That query
            // reads the database, not rows added earlier in this loop, so two items with the same
            // lesson and target both insert.
            foreach (var share in shares)
            {
                var current = await db.LessonShares
                    .FirstOrDefaultAsync(x => x.LessonUid == share.LessonUid
                                           && x.TargetUserId == share.TargetUserId, ct);

                if (current == null)
                {
                    // A delete flag for a row that does not exist is dropped, so nothing is stored
                    // for it.
                    if (share.IsToDelete == false)
                    {
                        // Fills in a new GUID when the uid is blank. CreatedAt is kept unless it
                        // is default(DateTime), and UpdatedAt is always the current UTC time.
                        share.ShareUid = string.IsNullOrWhiteSpace(share.ShareUid) ? Guid.NewGuid().ToString() : share.ShareUid;
                        share.CreatedAt = share.CreatedAt == default ? DateTime.UtcNow : share.CreatedAt;
                        share.UpdatedAt = DateTime.UtcNow;
                        share.IsToDelete = false;
                        db.LessonShares.Add(share);
                    }
                }
                else
                {
                    // An incoming delete removes the stored row outright, whatever either
                    // timestamp says.
                    if (share.IsToDelete == true)
                    {
                        if (current != null)
                        {
                            db.LessonShares.Remove(current);
                        }
                    }
                    else if (share.UpdatedAt > current.UpdatedAt)
                    {
                        // Newer-wins rule: an incoming UpdatedAt of 10:05 against a stored 10:00
                        // updates the owner and stamps the current time, while an equal or older
                        // incoming value leaves the row untouched.
                        current.OwnerUserId = share.OwnerUserId;
                        current.UpdatedAt = DateTime.UtcNow;
                        current.IsToDelete = share.IsToDelete;
                    }
                }
            }

            await db.SaveChangesAsync(ct);
        }

        public async Task RemoveAsync(string lessonUid, string targetUserId, CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);
            var e = await db.LessonShares
                .FirstOrDefaultAsync(x => x.LessonUid == lessonUid && x.TargetUserId == targetUserId, ct);
            // A missing row is a no-op, and no save is issued.
            if (e != null) { db.LessonShares.Remove(e); await db.SaveChangesAsync(ct); }
        }

        public async Task<LessonShare?> GetByUidAsync(string shareUid, CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);
            // The entity is read through a tracking query, but its context is disposed on return,
            // so the caller receives a detached object.
            return await db.LessonShares.FirstOrDefaultAsync(x => x.ShareUid == shareUid, ct);
        }

        public async Task<List<LessonShare>> ListTargetsAsync(string lessonUid, CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);
            // Loads the TargetUser navigation and lists the newest shares first.
            return await db.LessonShares.AsNoTracking()
                .Include(x => x.TargetUser)
                .Where(x => x.LessonUid == lessonUid)
                .OrderByDescending(x => x.CreatedAt)
                .ToListAsync(ct);
        }

        public async Task<int> CountTargetsAsync(string lessonUid, CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);
            // Counts every share row for the lesson, including rows whose delete flag is set.
            return await db.LessonShares.AsNoTracking()
                .CountAsync(x => x.LessonUid == lessonUid, ct);
        }

        public async Task<List<string>> ListLessonUidsSharedToAsync(string myUserId, CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);
            // Distinct lists each lesson once, even when several rows link it to this user.
            return await db.LessonShares
                .AsNoTracking()
                .Where(x => x.TargetUserId == myUserId)
                .Select(x => x.LessonUid)
                .Distinct()
                .ToListAsync(ct);
        }

        public async Task<IReadOnlyList<MyPublishedSummary>> ListMyPublishedSummaryAsync(
            string userId,
            string keyword,
            string langTarget,
            VisibilityLevel visibility,
            CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);

            keyword ??= "";
            keyword = keyword.Trim();
            // Escapes LIKE wildcards with "\" (passed as the ESCAPE character below; SQLite LIKE
            // has no bracket classes) so typed "%" and "_" match literally; "\" is escaped first,
            // because escaping it last would also hit the escapes just added. An empty or null
            // keyword leaves "%%", and the filter below is then skipped.
            var pat = "%" + keyword.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_") + "%";
            // Owner id comes from the session singleton, so lessons owned by the current session's
            // owner are included even if another user created them.
            var ownerId = UserSession.Instance.OwnerId;

            var q = db.Lessons.AsNoTracking()
                .Where(l => (l.CreatedBy == userId || l.OwnerId == ownerId)
                         && l.LangTarget == langTarget
                         && l.IsToDelete == false);

            // Values up to Private apply no visibility filter, while higher values keep only
            // lessons at exactly that level.
            if (visibility > VisibilityLevel.Private)
            {
                q = q.Where(l => l.Visibility == visibility);
            }

            if (!string.IsNullOrWhiteSpace(keyword))
            {
                q = q.Where(l =>
                    EF.Functions.Like(l.LessonTitle ?? "", pat, "\\") ||
                    EF.Functions.Like(l.Level ?? "", pat, "\\") ||
                    EF.Functions.Like(l.Memo ?? "", pat, "\\")
                );
            }

            // Sorted by title descending. The share count is a per-lesson subquery over all share
            // rows, computed in the same database query.
            var items = await q
                .OrderByDescending(x => x.LessonTitle)
                .Select(x => new MyPublishedSummary(
                    x.LessonUid,
                    x.LessonTitle,
                    x.NativeTitle,
                    x.LangTarget,
                    x.LangNative,
                    x.Visibility,
                    x.UpdatedAt,
                    db.LessonShares.Count(s => s.LessonUid == x.LessonUid)
                ))
                .ToListAsync(ct);

            return items;
        }

        public async Task<List<LessonShare>> GetTargetsByLessonAsync(string ownerUserId, string lessonUid, CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);
            // Unlike ListTargetsAsync, this also filters by owner and orders by target user id.
            return await db.LessonShares.AsNoTracking()
                .Where(x => x.OwnerUserId == ownerUserId && x.LessonUid == lessonUid)
                .Include(x => x.TargetUser)
                .OrderBy(x => x.TargetUserId)
                .ToListAsync(ct);
        }

        public async Task<List<SharedLessonBrief>> GetLessonsSharedToTargetAsync(
            string ownerUserId,
            string targetUserId,
            string keyword,
            string langTarget,
            int page = 1,
            int pageSize = 50,
            CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);

            // The inner join drops shares whose lesson row is absent, and the lesson's delete flag
            // is not checked.
            var query =
                from s in db.LessonShares.AsNoTracking()
                join l in db.Lessons.AsNoTracking()
                        on s.LessonUid equals l.LessonUid
                where s.OwnerUserId == ownerUserId
                   && s.TargetUserId == targetUserId
                   && l.LangTarget == langTarget
                select new
                {
                    l.LessonUid,
                    l.LessonTitle,
                    l.NativeTitle,
                    l.Visibility,
                    s.CreatedAt
                };

            if (!string.IsNullOrWhiteSpace(keyword))
            {
                // Unlike ListMyPublishedSummaryAsync, the keyword is not escaped, so any "%" or
                // "_" it contains acts as a wildcard.
                var pat = $"%{keyword.Trim()}%";
                query = query.Where(x => EF.Functions.Like(x.LessonTitle, pat));
            }

            var items = await query
                .OrderByDescending(x => x.CreatedAt)
                .Skip((page - 1) * pageSize)
                .Take(pageSize)
                .Select(x => new SharedLessonBrief(
                    x.LessonUid,
                    x.LessonTitle,
                    x.NativeTitle,
                    x.Visibility,
                    x.CreatedAt))
                .ToListAsync(ct);

            return items;
        }

        public async Task<List<LessonShare>> GetChangedListAsync(string userId, DateTime? since, CancellationToken ct = default)
	{
	    return await Task.FromResult(new List<LessonShare>());
	}


    }
}
