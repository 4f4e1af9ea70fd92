/*
 * Writes two kinds of AI usage log entry to the remote database context, each through its own
 * method and table. Both methods follow the same steps: stamp CreatedAt with the current UTC time,
 * add the entity, then save at once so the row is stored before the returned task completes.
 */
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using System;
using Microsoft.EntityFrameworkCore;
using Zalrator.Domain.Enums;
using System.Threading;
using System.Threading.Tasks;

namespace Zalrator.Data.Remote
{
    public class AiUsageRepository : IAiUsageLogRepository
    {
        private readonly RemoteDbContext _db;

        public AiUsageRepository(RemoteDbContext db)
        {
            _db = db;
        }

        /// <summary>
        /// Pipeline-kedvezményezett hívásnaplóz (background bot/tool-end)
        /// </summary>
        public async Task AddAsync(AiUsageLog log, CancellationToken ct = default)
        {
            // Any CreatedAt the caller set is overwritten, so stored times always come from this
            // clock at UTC offset zero.
            log.CreatedAt = DateTimeOffset.UtcNow;
            _db.AiUsageLogs.Add(log);
            // SaveChangesAsync commits every pending change on the shared context, not just this
            // log entry.
            await _db.SaveChangesAsync(ct);
        }

        /// <summary>
        /// Az összes olyan AI-hívás naplója, ahol az önérvényű orchestrátor irányított szolgáltatást a felhasználó számára.
        /// </summary>
        public async Task AddDirectAsync(AiDirectUsageLog log, CancellationToken ct = default)
        {
            log.CreatedAt = DateTimeOffset.UtcNow;
            _db.AiDirectUsageLogs.Add(log);
            await _db.SaveChangesAsync(ct);
        }
    }
}
