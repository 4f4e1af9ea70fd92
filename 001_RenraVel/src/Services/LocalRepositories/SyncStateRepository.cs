/*
 * Stores and reads one last-synced timestamp for each pair of entity name and scope key in the
 * local SyncStates table. The entity name defaults to the type name of T. SetEntity replaces it
 * for every later call on this instance, so it must run before the reads and writes it should
 * affect. Each method opens its own short-lived context from the factory.
 */
using Microsoft.EntityFrameworkCore;
using Zalrator.Data;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using System.Linq;

namespace RenraVel.Services.LocalRepositories;

public sealed class SyncStateRepository<T> : ISyncStateRepository<T>
{
    private readonly IDbContextFactory<LocalDbContext> _factory;
    private string _entity = typeof(T).Name;

    public void SetEntity(string entity)
    {
        _entity = entity;
    }

    public SyncStateRepository(IDbContextFactory<LocalDbContext> factory)
    {
        _factory = factory;
    }

    public async Task<DateTime?> GetLastSyncedAtAsync(string? scope = null, CancellationToken ct = default)
    {
        // A null, empty or whitespace scope maps to the shared "__global__" key, so a read with
        // null and a write with "  " reach the same row.
        var scopeKey = string.IsNullOrWhiteSpace(scope) ? "__global__" : scope!;
        await using var db = await _factory.CreateDbContextAsync(ct);

        var s = await db.SyncStates.AsNoTracking()
            .FirstOrDefaultAsync(x => x.EntityName == _entity && x.ScopeKey == scopeKey, ct);

        return s?.LastSyncedAt;
    }

    public async Task SetLastSyncedAtAsync(string scope, DateTime value, CancellationToken ct = default)
    {
        var scopeKey = string.IsNullOrWhiteSpace(scope) ? "__global__" : scope!;
        await using var db = await _factory.CreateDbContextAsync(ct);

        // This is a tracked query, so the LastSyncedAt change below is written by
        // SaveChangesAsync; when no row matches, a new one is inserted instead.
        var s = await db.SyncStates.FirstOrDefaultAsync(x => x.EntityName == _entity && x.ScopeKey == scopeKey, ct);
        if (s == null)
        {
            db.SyncStates.Add(new SyncState
            {
                EntityName = _entity,
                ScopeKey = scopeKey,
                LastSyncedAt = value
            });
        }
        else
        {
            s.LastSyncedAt = value;
        }

        await db.SaveChangesAsync(ct);
    }
}
