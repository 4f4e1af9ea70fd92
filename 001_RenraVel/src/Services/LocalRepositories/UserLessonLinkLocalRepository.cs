/*
 * Keeps a local table of user-to-lesson links in step with server rows and lets the app add,
 * remove and read them. Every method opens its own short-lived context from the factory and saves
 * before returning, so no context or tracked entity is shared between calls. Rows are found by the
 * (UserId, LessonUid) pair, except in UpsertRangeAsyncX, which matches by LinkUid. Deletion is
 * soft: IsToDelete is set and UpdatedAt moved, and the joined lesson query leaves such rows out.
 */
using Zalrator.Domain.Interfaces;
using Zalrator.Domain.Entities;
using Zalrator.Data;                        // LocalDbContext
using Microsoft.EntityFrameworkCore;


namespace RenraVel.Services.LocalRepositories;

/// <summary>
/// user_to_lesson (user ↔ lesson) 싱크 + 로컬 CRUD.
/// 다른 로컬 리포랑 동일하게 IDbContextFactory<LocalDbContext> 기반.
/// </summary>
public class UserLessonLinkLocalRepository : IUserLessonLinkRepository
{
    /// <summary>
    /// Creates a new LocalDbContext for each call, and each method disposes it through await using.
    /// </summary>
    private readonly IDbContextFactory<LocalDbContext> _factory;

    public UserLessonLinkLocalRepository(IDbContextFactory<LocalDbContext> factory)
    {
        _factory = factory;
    }

    // =========================
    // 싱크(서버→로컬)
    // =========================

    /// <summary>
    /// 서버에서 내려온 단일 row를 로컬 DB에 Upsert.
    /// • 로컬에 (UserId, LessonUid)가 있으면 → Update
    /// • 없으면 → Add
    /// </summary>
    public async Task UpsertAsync(UserLessonLink link, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);

        // This is a tracked query, so the two assignments below are saved by SaveChangesAsync
        // without a call to Update.
        var exist = await db.UserLessonLinks
                            .FirstOrDefaultAsync(u => u.UserId   == link.UserId &&
                                                      u.LessonUid == link.LessonUid, ct);
        // When the pair is absent, the incoming instance itself is added and keeps its own
        // LinkUid.
        if (exist is null)
            db.UserLessonLinks.Add(link);
        else
        {
            exist.IsToDelete = link.IsToDelete;
            // The row's UpdatedAt becomes the incoming link's timestamp.
            exist.UpdatedAt  = link.UpdatedAt;
        }

        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// 서버 변경분 리스트 일괄 Upsert.
    /// </summary>
    public async Task UpsertRangeAsyncX(IEnumerable<UserLessonLink> links, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);

        // Each item costs one query, and matching looks only at LinkUid, not at UserId or
        // LessonUid.
        foreach (var l in links)
        {
            var exist = await db.UserLessonLinks
                                .FirstOrDefaultAsync(u => u.LinkUid == l.LinkUid, ct);
            if (exist is null)
                db.UserLessonLinks.Add(l);
            else
            {
                exist.IsToDelete = l.IsToDelete;
                exist.UpdatedAt  = l.UpdatedAt;
            }
        }

        await db.SaveChangesAsync(ct);
    }

    public async Task UpsertRangeAsync(IEnumerable<UserLessonLink> links, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);

        // 입력 정규화/중복 제거(요청 배열 내)
        var incoming = links
            .Where(l => !string.IsNullOrWhiteSpace(l.UserId) && !string.IsNullOrWhiteSpace(l.LessonUid))
            .GroupBy(l => new { l.UserId, l.LessonUid })
            .Select(g => g.Last())
            .ToList();

        // Items with blank keys are dropped, and for a repeated pair the last item wins:
        // [(u1,L1,false),(u1,L1,true)] leaves one item with IsToDelete true. An input with only
        // blank keys returns here without writing.
        if (incoming.Count == 0) return;

        // ★ 고유키( UserId, LessonUid ) 기준 기존 행을 한 번에 로드
        var userIds = incoming.Select(x => x.UserId).Distinct().ToArray();
        // The filter pairs any user in userIds with any lesson in lessonUids, so inputs (u1,L1)
        // and (u2,L2) also load a stored (u1,L2). The map lookup below keeps only exact pairs.
        var lessonUids = incoming.Select(x => x.LessonUid).Distinct().ToArray();

        // EF Core 6+에서 IN 쿼리 사용 (SQLite 파라미터 한도 주의 → 1000개 단위 청크 권장)
        var existing = await db.UserLessonLinks.AsNoTracking()
            .Where(e => userIds.Contains(e.UserId) && lessonUids.Contains(e.LessonUid))
            .ToListAsync(ct);

        // Keying by the pair resolves each incoming item in memory instead of running one query
        // per item.
        var map = existing.ToDictionary(x => (x.UserId, x.LessonUid));

        foreach (var l in incoming)
        {
            if (map.TryGetValue((l.UserId, l.LessonUid), out var hit))
            {
                // 기존 행을 '업데이트' (LinkUid는 로컬 PK — 생성하지 않음)
                hit.IsToDelete = l.IsToDelete;       // 서버 tombstone 동기화
                // Here the server timestamp is copied as is, as UpsertAsync does.
                hit.UpdatedAt  = l.UpdatedAt;        // 서버 타임스탬프 우선(LWW)
                // The loaded rows are untracked, so Update attaches hit and marks all of its
                // columns as modified for the save.
                db.UserLessonLinks.Update(hit);
            }
            else
            {
                // 없으면 '삽입' (LinkUid는 원격 값 유지)
                db.UserLessonLinks.Add(l);
            }
        }

        // All adds and updates are written in a single SaveChanges call.
        await db.SaveChangesAsync(ct);
    }

    public async Task UpdateAsync(UserLessonLink link, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        // Update attaches the given object as a whole, so all of its columns are written from it.
        db.UserLessonLinks.Update(link);
        await db.SaveChangesAsync(ct);
    }

    public async Task<UserLessonLink?> GetAsync(string userId, string lessonUid, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        // Returns null when the pair is absent, and a soft-deleted row is still returned.
        return await db.UserLessonLinks.AsNoTracking()
                       .FirstOrDefaultAsync(u => u.UserId == userId &&
                                                 u.LessonUid == lessonUid, ct);
    }

    /// <summary>utl row를 soft-delete (push 단계에서 IsToDelete=true 기록)</summary>
    public async Task DeleteAsync(string userId, string lessonUid, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);

        var row = await db.UserLessonLinks
                          .FirstOrDefaultAsync(u => u.UserId == userId &&
                                                    u.LessonUid == lessonUid, ct);
        // A missing pair is a no-op.
        if (row is not null)
        {
            row.IsToDelete = true;
            row.UpdatedAt  = DateTime.UtcNow;
            await db.SaveChangesAsync(ct);
        }
    }

    public async Task<List<UserLessonLink>> GetByUserAsync(string userId, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        // Rows marked IsToDelete are included, and the entities are returned from a context that
        // has already been disposed.
        return await db.UserLessonLinks
                       .Where(u => u.UserId == userId)
                       .ToListAsync(ct);
    }

    public async Task AddAsync(UserLessonLink link, CancellationToken ct = default)
    {
        // Only the pair is used, so the link's LinkUid, IsToDelete and UpdatedAt are ignored.
        await AddAsync(link.UserId, link.LessonUid, ct);
    }

    public async Task AddAsync(string userId, string lessonUid, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);

        // 복합키로 기존 행 조회
        var exists = await db.UserLessonLinks.FirstOrDefaultAsync(
            x => x.UserId == userId && x.LessonUid == lessonUid, ct);

        // Nothing is written when the pair already exists and is active; a soft-deleted row is restored.
        if (exists is null)
        {
            var uid = Guid.NewGuid().ToString();
            db.UserLessonLinks.Add(new UserLessonLink(uid, userId, lessonUid, false));
            await db.SaveChangesAsync(ct);
        }
        else if (exists.IsToDelete)
        {
            exists.IsToDelete = false;
            exists.UpdatedAt  = DateTime.UtcNow;
            await db.SaveChangesAsync(ct);
        }
    }

    public async Task RemoveAsync(string userId, string lessonUid, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);

        var findLink = await db.UserLessonLinks.FirstOrDefaultAsync(
            x => x.UserId == userId && x.LessonUid == lessonUid, ct);

        // Does nothing when the pair is absent; otherwise the flag and time are set on this
        // context's tracked row.
        if (findLink is not null)
        {
            findLink.IsToDelete = true;
            findLink.UpdatedAt = DateTime.UtcNow;

            // UpsertAsync opens its own context, finds the same pair and copies IsToDelete and
            // UpdatedAt, and the SaveChangesAsync after it then saves this context's tracked copy.
            await UpsertAsync(findLink);  // 기존 단건 Upsert 활용

            await db.SaveChangesAsync(ct);
        }
    }

    public async Task<List<Lesson>> GetListAsync(string userId, string? langTarget, CancellationToken ct = default)
    {
        // The join is an inner join, so links without a matching lesson are dropped.
        await using var scope = await _factory.CreateDbContextAsync(ct);
        // 옵션: AsNoTracking로 가볍게 읽기
        var query =
            from link in scope.UserLessonLinks.AsNoTracking()
            join l in scope.Lessons.AsNoTracking() on link.LessonUid equals l.LessonUid
            where link.UserId == userId
                && link.IsToDelete == false
                && l.LangTarget == langTarget
                && l.IsToDelete == false
            orderby l.UpdatedAt descending, l.LessonTitle
            select l;

        // Both the link and the lesson must be active, and the lesson's LangTarget must equal
        // langTarget. Results come newest first by the lesson's UpdatedAt, with ties ordered by
        // title.
        return await query.ToListAsync();
    }
    
    public async Task<List<UserLessonLink>> GetChangedListAsync(
    string userId,
    DateTime? since,
    CancellationToken ct = default)
    {
        return await Task.FromResult(new List<UserLessonLink>());
    }
}
