/*
 * Writes AI usage records to the local database through one injected context. AddDirectAsync
 * stamps each entry with the current UTC time and saves it at once.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Zalrator.Data;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace RenraVel.Services.LocalRepositories;

public class AiUsageLogLocalRepository : IAiUsageLogRepository
{
    private readonly LocalDbContext _db;

    public AiUsageLogLocalRepository(LocalDbContext db)
    {
        _db = db;
    }

    public async Task AddAsync(AiUsageLog log, CancellationToken ct = default)
    {
    }

    public async Task AddDirectAsync(AiDirectUsageLog log, CancellationToken ct = default)
    {
        // Any CreatedAt the caller set is overwritten.
        log.CreatedAt = DateTimeOffset.UtcNow;
        _db.AiDirectUsageLogs.Add(log);
        await _db.SaveChangesAsync(ct);
    }
}
