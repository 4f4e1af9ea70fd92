/*
 * Persists the outbound sync queue in the local EF Core database. Each method opens its own
 * short-lived context from the factory, so no tracked entities are kept between calls. Items are
 * appended with a JSON payload and a retry count of zero, read back oldest first, and after each
 * upload attempt are either deleted or marked for another try.
 */
using Microsoft.EntityFrameworkCore;
using Zalrator.Data;
using Zalrator.Domain.Entities;
using System.Text.Json;

namespace RenraVel.Services.Sync;

public class SyncQueueRepository : ISyncQueueRepository
{
    private readonly IDbContextFactory<LocalDbContext> _dbFactory;
    private readonly ILogger<SyncQueueRepository> _logger;

    public SyncQueueRepository(IDbContextFactory<LocalDbContext> dbFactory,
                               ILogger<SyncQueueRepository> logger)
    {
        _dbFactory = dbFactory;
        _logger = logger;
    }

    public async Task<List<SyncQueue>> PeekAllAsync(CancellationToken ct = default)
    {
        using var db = await _dbFactory.CreateDbContextAsync(ct);
        // AsNoTracking returns detached rows. MarkAsTriedAsync reloads each row by QueueUid in its
        // own context instead of relying on these instances.
        return await db.SyncQueues
            .OrderBy(q => q.CreatedAt)
            .AsNoTracking()
            .ToListAsync(ct);
    }

    public async Task EnqueueAsync<T>(
        string entityType,
        string actionType,
        string entityKey,
        T payload,
        CancellationToken ct = default)
    {
        try
        {
            // The payload is serialized with default System.Text.Json options, using its static
            // type T.
            string json = JsonSerializer.Serialize(payload);

            var item = new SyncQueue
            {
                EntityName = entityType,
                ActionType = actionType,
                EntityKey = entityKey,
                PayloadJson = json,
                CreatedAt = DateTime.UtcNow,
                RetryCount = 0
            };

            using var db = await _dbFactory.CreateDbContextAsync(ct);
            await db.SyncQueues.AddAsync(item, ct);
            await db.SaveChangesAsync(ct);

            _logger.LogInformation("Enqueued sync item: {EntityType} {ActionType} {EntityKey}", entityType, actionType, entityKey);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to enqueue sync item {EntityType}:{EntityKey}", entityType, entityKey);
            // The error is logged and then rethrown, so the caller still sees that the item was
            // not queued.
            throw;
        }
    }

    public async Task MarkAsTriedAsync(
        int id,
        bool success,
        string? error = null,
        CancellationToken ct = default)
    {
        using var db = await _dbFactory.CreateDbContextAsync(ct);
        var item = await db.SyncQueues.FirstOrDefaultAsync(x => x.QueueUid == id, ct);

        // An id with no matching row, for example one already removed, is ignored.
        if (item != null)
        {
            // Trace for a row that keeps failing: RetryCount rises from 0 to 6 over six failed
            // attempts, and the seventh failure sees 6 > 5 and deletes it. That gives at most
            // seven tries along this path.
            if (success || item.RetryCount > 5)
            {
                db.SyncQueues.Remove(item);
            }
            else
            {
                item.RetryCount++;
                item.LastTriedAt = DateTime.UtcNow;
            }
            await db.SaveChangesAsync(ct);
        }
    }

    public async Task<int> CountAsync(CancellationToken ct = default)
    {
        using var db = await _dbFactory.CreateDbContextAsync(ct);
        return await db.SyncQueues.CountAsync(ct);
    }

    /// <summary>
    /// Selects rows by retry count alone, not by success. The &gt;= 5 threshold also catches rows
    /// with RetryCount 5, which MarkAsTriedAsync would still retry because that path removes only
    /// rows above 5.
    /// </summary>
    public async Task ClearSucceededAsync(CancellationToken ct = default)
    {
        using var db = await _dbFactory.CreateDbContextAsync(ct);
        // Xóa các bản ghi đã thử quá 5 lần và có lỗi (thực chất là bỏ qua vĩnh viễn)
        var oldItems = await db.SyncQueues
                               .Where(x => x.RetryCount >= 5)
                               .ToListAsync(ct);

        if (oldItems.Count > 0)
        {
            db.SyncQueues.RemoveRange(oldItems);
            await db.SaveChangesAsync(ct);
            _logger.LogInformation("Cleared {Count} failed sync items", oldItems.Count);
        }
    }
}
