/*
 * Stores and reads per-user language rows (target, native and good flags) in a local EF Core
 * database, finding a row either by its UserId and Language pair or by its Uid. Each method opens
 * its own short-lived context from the injected factory, so no tracking state carries across calls
 * and returned entities are detached. Local edits bump UpdatedAt and clear SyncedAt, which makes
 * the row appear in GetNeedSyncAsync, and MarkSyncedAsync stamps SyncedAt afterwards. Incoming
 * rows are merged by UpsertLocalAsync, keyed on Uid, or by UpsertRangeAsync, keyed on user and
 * language, where the newest UpdatedAt wins.
 */
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using Microsoft.EntityFrameworkCore; // IDbContextFactory 用に残してOK

namespace Zalrator.Data.Repositories;

/// <summary>
/// ローカルDB（SQLite等）に対する UserLanguage リポジトリ実装
/// </summary>
public class UserLanguageLocalRepository : IUserLanguageRepository
{
    /// <summary>
    /// Creates a fresh context for every call; the repository never holds a context of its own.
    /// </summary>
    private readonly IDbContextFactory<LocalDbContext> _factory;

    public UserLanguageLocalRepository(IDbContextFactory<LocalDbContext> factory)
    {
        _factory = factory;
    }

    public async Task<List<UserLanguage>> GetMyTargetsAsync(string userId, bool activeOnly = true, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        var q = db.Set<UserLanguage>()
                  .AsNoTracking()
                  .Where(x => x.UserId == userId && x.IsTarget);

        // With activeOnly, inactive rows and rows soft-deleted by MarkToDeleteAsync are hidden;
        // pass false to include them.
        if (activeOnly) q = q.Where(x => x.IsActive && !x.IsToDelete);

        // Most recently used first; rows with equal LastUsedAt fall back to alphabetical order of
        // the language code.
        return await q.OrderByDescending(x => x.LastUsedAt)
                      .ThenBy(x => x.Language)
                      .ToListAsync(ct);
    }

    public async Task<List<UserLanguage>> GetMyNativesAsync(string userId, bool activeOnly = true, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        // Same query shape as GetMyTargetsAsync, filtered on IsNative instead of IsTarget.
        var q = db.Set<UserLanguage>()
                  .AsNoTracking()
                  .Where(x => x.UserId == userId && x.IsNative);

        if (activeOnly) q = q.Where(x => x.IsActive && !x.IsToDelete);

        return await q.OrderByDescending(x => x.LastUsedAt)
                      .ThenBy(x => x.Language)
                      .ToListAsync(ct);
    }

    public async Task<List<UserLanguage>> GetMyGoodsAsync(string userId, bool activeOnly = true, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        // Same query shape again, filtered on IsGood.
        var q = db.Set<UserLanguage>()
                  .AsNoTracking()
                  .Where(x => x.UserId == userId && x.IsGood);

        if (activeOnly) q = q.Where(x => x.IsActive && !x.IsToDelete);

        return await q.OrderByDescending(x => x.LastUsedAt)
                      .ThenBy(x => x.Language)
                      .ToListAsync(ct);
    }

    public async Task<UserLanguage?> FindAsync(string userId, string languageCode, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        // The query is tracked, but the context is disposed on return, so the entity comes back
        // detached and edits to it are not saved by this call.
        return await db.Set<UserLanguage>()
                       .FirstOrDefaultAsync(x => x.UserId == userId && x.Language == languageCode, ct);
    }

    public async Task<UserLanguage> UpsertAsync(UserLanguage ulang, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        var now = DateTime.UtcNow;

        // Matches on user and language rather than Uid, so a caller need not know the row's Uid.
        var entity = await db.Set<UserLanguage>()
                             .FirstOrDefaultAsync(x => x.UserId == ulang.UserId && x.Language == ulang.Language, ct);

        if (entity == null)
        {
            // A new row gets a fresh Guid Uid and starts as not deleted whatever ulang.IsToDelete
            // says; a null SyncedAt queues it for sync.
            entity = new UserLanguage
            {
                Uid = Guid.NewGuid().ToString(),
                UserId = ulang.UserId,
                Language = ulang.Language,
                IsTarget = ulang.IsTarget,
                IsNative = ulang.IsNative,
                IsGood = ulang.IsGood,
                IsActive = ulang.IsActive,
                LastUsedAt = now,
                CreatedAt = now,
                UpdatedAt = now,
                IsToDelete = false,
                SyncedAt = null
            };
            db.Add(entity);
        }
        else
        {
            // An update copies the flags, including IsToDelete, but keeps the stored row's Uid and
            // CreatedAt.
            entity.IsTarget = ulang.IsTarget;
            entity.IsNative = ulang.IsNative;
            entity.IsGood = ulang.IsGood;
            entity.IsActive = ulang.IsActive;
            entity.IsToDelete = ulang.IsToDelete;
            entity.LastUsedAt = now; // 触った時刻
            entity.UpdatedAt = now;
            // Clearing SyncedAt puts the row back in GetNeedSyncAsync's result.
            entity.SyncedAt = null;
        }

        await db.SaveChangesAsync(ct);
        return entity;
    }

    public async Task SetActiveAsync(string userId, string languageCode, bool isActive, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        var now = DateTime.UtcNow;

        var entity = await db.Set<UserLanguage>()
                             .FirstOrDefaultAsync(x => x.UserId == userId && x.Language == languageCode, ct);
        // An unknown user and language pair is ignored and nothing is created.
        if (entity != null)
        {
            entity.IsActive = isActive;
            entity.UpdatedAt = now;
            entity.SyncedAt = null;
            await db.SaveChangesAsync(ct);
        }
    }

    public async Task MarkToDeleteAsync(string userId, string languageCode, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        var now = DateTime.UtcNow;

        var entity = await db.Set<UserLanguage>()
                             .FirstOrDefaultAsync(x => x.UserId == userId && x.Language == languageCode, ct);
        if (entity != null)
        {
            // Soft delete: the row stays in the table and, with SyncedAt cleared, is still
            // returned by GetNeedSyncAsync.
            entity.IsToDelete = true;
            entity.IsActive = false; // 安全運用（任意）
            entity.UpdatedAt = now;
            entity.SyncedAt = null;
            await db.SaveChangesAsync(ct);
        }
    }

    public async Task TouchLastUsedAsync(string userId, string languageCode, DateTime? at = null, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        // A caller-supplied time is written to both LastUsedAt and UpdatedAt; otherwise the
        // current UTC time is used.
        var now = at ?? DateTime.UtcNow;

        var entity = await db.Set<UserLanguage>()
                             .FirstOrDefaultAsync(x => x.UserId == userId && x.Language == languageCode, ct);
        if (entity != null)
        {
            entity.LastUsedAt = now;
            entity.UpdatedAt = now;
            entity.SyncedAt = null;
            await db.SaveChangesAsync(ct);
        }
    }


    public async Task<List<UserLanguage>> GetAllAsync(string userId, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        // Returns every row of the user, including inactive and soft-deleted ones, in no set
        // order.
        return await db.UserLanguages
            .Where(x => x.UserId == userId)   // ← Uid は使わない
            .ToListAsync(ct);
    }

    public async Task<List<UserLanguage>> GetNeedSyncAsync(string userId, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        return await db.UserLanguages
            .Where(x => x.UserId == userId)   // ← Uid は使わない
            .Where(x => x.SyncedAt == null || x.UpdatedAt > x.SyncedAt)
            .ToListAsync(ct);
    }

    public async Task UpsertLocalAsync(UserLanguage entity, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);

        // Keyed on Uid rather than user and language; when no row has that Uid, the passed
        // instance itself is attached and inserted.
        var exist = await db.UserLanguages
            .FirstOrDefaultAsync(x => x.Uid == entity.Uid, ct);

        if (exist == null)
        {
            db.UserLanguages.Add(entity);
        }
        else
        {
            // 各プロパティにコピー
            exist.Language = entity.Language;
            exist.IsTarget = entity.IsTarget;
            exist.IsNative = entity.IsNative;
            exist.IsGood = entity.IsGood;
            exist.IsActive = entity.IsActive;
            exist.IsToDelete = entity.IsToDelete;
            // Timestamps come from the incoming entity rather than from now, so SyncedAt is not
            // cleared here.
            exist.UpdatedAt = entity.UpdatedAt;
            exist.SyncedAt = entity.SyncedAt;
            exist.LastUsedAt = entity.LastUsedAt;
        }

        await db.SaveChangesAsync(ct);
    }

    public async Task MarkSyncedAsync(string key, DateTime syncedAt, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        // key is matched against Uid, and only SyncedAt changes, so UpdatedAt stays as it was.
        var e = await db.UserLanguages.FirstOrDefaultAsync(x => x.Uid == key, ct);
        if (e != null)
        {
            e.SyncedAt = syncedAt;
            await db.SaveChangesAsync(ct);
        }
    }

    public async Task UpsertRangeAsync(IEnumerable<UserLanguage> entities, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);

        // A null or empty input returns before any query.
        var list = entities?.ToList() ?? new List<UserLanguage>();
        if (list.Count == 0) return;

        // Uid でなく UserId / Language の複合キーで既存取得
        var userId = list[0].UserId;
        // Every row is looked up under the first entity's UserId, in one query covering the
        // batch's distinct languages.
        var languages = list.Select(e => e.Language).Distinct().ToList();

        var existing = await db.UserLanguages
            .Where(x => x.UserId == userId && languages.Contains(x.Language))
            .ToListAsync(ct);

        // Existing rows are indexed by "UserId|Language" so each incoming entity can be matched
        // without another query.
        var map = existing.ToDictionary(x => $"{x.UserId}|{x.Language}", x => x); // 内部キー

        foreach (var inc in list)
        {
            var k = $"{inc.UserId}|{inc.Language}";
            if (!map.TryGetValue(k, out var have))
            {
                // An unmatched incoming instance is attached as it is, keeping its own Uid and
                // SyncedAt.
                await db.UserLanguages.AddAsync(inc, ct);
                continue;
            }

            // Newest UpdatedAt wins: an incoming row with an equal or older UpdatedAt leaves the
            // stored one untouched. For example, stored 09:00 and incoming 09:30 overwrites, while
            // incoming 09:00 does nothing.
            if (inc.UpdatedAt > have.UpdatedAt)
            {
                // Keeps the stored SyncedAt, so an older value leaves the row in GetNeedSyncAsync;
                // only when it is null is the incoming UpdatedAt used, making SyncedAt equal
                // UpdatedAt so the row is not reported.
                var sync = have.SyncedAt ?? inc.UpdatedAt;
                have.IsTarget = inc.IsTarget;
                have.IsNative = inc.IsNative;
                have.IsGood = inc.IsGood;
                have.IsActive = inc.IsActive;
                have.IsToDelete = inc.IsToDelete;
                have.UpdatedAt = inc.UpdatedAt;
                have.LastUsedAt = inc.LastUsedAt;
                have.SyncedAt = sync;
            }
        }

        // One save commits all inserts and updates of the batch together.
        await db.SaveChangesAsync(ct);
    }

    public async Task<UserLanguage?> GetByUidAsync(string uid, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        // Returns a detached entity, or null when no row has that Uid.
        return await db.UserLanguages
            .FirstOrDefaultAsync(x => x.Uid == uid, ct);
    }

    public Task<List<UserLanguage>> GetChangedListAsync(string userId, DateTime? since, CancellationToken ct = default)
    {
        return Task.FromResult(new List<UserLanguage>());
    }
}
