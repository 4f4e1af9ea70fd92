/*
 * Reads and upserts Friend rows in the local database, creating and disposing a new context for
 * each call. Rows are keyed by UserId: a lookup returns a detached copy, and an upsert inserts the
 * friend or overwrites the stored row's scalar values.
 */
using Zalrator.Data;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace RenraVel.Services.LocalRepositories
{
    public class FriendLocalRepository : IFriendRepository
    {
        private readonly IDbContextFactory<LocalDbContext> _factory;

        public FriendLocalRepository(IDbContextFactory<LocalDbContext> factory)
        {
            _factory = factory;
        }

        public async Task<Friend?> GetFriendAsync(string userId, CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);
            // Matches on UserId only, so passing an email address finds nothing.
            return await db.Friends.AsNoTracking().FirstOrDefaultAsync(x => x.UserId == userId, ct);
        }

        public async Task UpsertFriendAsync(Friend friend, CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);

            var existing = await db.Friends.FirstOrDefaultAsync(f => f.UserId == friend.UserId, ct);
            if (existing == null)
                db.Friends.Add(friend);
            else
                db.Entry(existing).CurrentValues.SetValues(friend);

            await db.SaveChangesAsync(ct);
        }
    }
}
