/*
 * Stores friends and friend links in a local Entity Framework Core database. Each method that
 * touches the database creates its own short-lived context from the factory and disposes it on
 * return, so tracking never carries over between calls and any entity handed back is detached.
 * Upserts look up a row by its natural key (UserId for friends, LinkUid for links), insert when
 * none exists, and otherwise copy the incoming values onto the stored row. Lookups by a pair of
 * users match the link in either direction, so it does not matter which user sent the request.
 */
using Zalrator.Data;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace RenraVel.Services.LocalRepositories
{
    public class FriendLinkLocalRepository : IFriendLinkRepository
    {
        /// <summary>
        /// Used only to create one context per operation; the repository keeps no context of its
        /// own.
        /// </summary>
        private readonly IDbContextFactory<LocalDbContext> _factory;

        public FriendLinkLocalRepository(IDbContextFactory<LocalDbContext> factory)
        {
            _factory = factory;
        }

        // Friend
        public async Task UpsertFriendAsync(Friend friend, CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);

            // Matching on UserId rather than the primary key lets the caller pass a new, untracked
            // Friend without knowing whether it was stored before.
            var existing = await db.Friends.FirstOrDefaultAsync(f => f.UserId == friend.UserId, ct);
            if (existing == null)
                db.Friends.Add(friend);
            else
                db.Entry(existing).CurrentValues.SetValues(friend);

            await db.SaveChangesAsync(ct);
        }

        // FriendLink
        public async Task AddAsync(FriendLink link, CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);
            await db.FriendLinks.AddAsync(link, ct);
            await db.SaveChangesAsync();
        }

        public async Task UpdateAsync(FriendLink link, CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);
            // Update attaches the link and marks its properties as modified, so every column is
            // written even if unchanged.
            db.FriendLinks.Update(link);
            await db.SaveChangesAsync();
        }

        public async Task UpsertAsync(FriendLink link, CancellationToken ct)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);

            // LinkUid is the upsert key: for an existing UID the stored row takes the incoming
            // scalar values, otherwise the link is inserted.
            var existing = await db.FriendLinks.FirstOrDefaultAsync(f => f.LinkUid == link.LinkUid, ct);
            if (existing == null)
                db.FriendLinks.Add(link);
            else
                db.Entry(existing).CurrentValues.SetValues(link);

            await db.SaveChangesAsync(ct);
        }

        public async Task DeleteAsync(string linkUid, CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);

            // The link is loaded through a separate context inside GetByUidAsync, so db does not
            // track it; Remove then attaches it and marks it as deleted.
            var link = await GetByUidAsync(linkUid, ct);
            if (link != null)
            {
                db.FriendLinks.Remove(link);
                await db.SaveChangesAsync(ct);
            }
        }

        public async Task DeleteAsync(FriendLink link, CancellationToken ct)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);

            // A null link is a no-op; otherwise the caller's instance is attached to this context
            // and deleted by its key.
            if (link != null)
            {
                db.FriendLinks.Remove(link);
                await db.SaveChangesAsync(ct);
            }
        }

        public async Task<Friend?> GetFriendAsync(string userId, CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);
            // The argument is compared with both UserId and Email, so an email address also finds
            // the friend; the first match wins.
            return await db.Friends.AsNoTracking()
                .FirstOrDefaultAsync(x => x.UserId == userId || x.Email == userId, ct);
        }

        public async Task<FriendLink?> GetByUidAsync(string linkUid, CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);
            return await db.FriendLinks
                .FirstOrDefaultAsync(x => x.LinkUid == linkUid, ct);
        }

        /// <summary>
        /// Get 1 friend link by whatever 2 users
        /// </summary>
        public async Task<FriendLink?> GetLinkAsync(
            string requesterId, string addresseeId,
            CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);
            // For users A and B, a link stored as A→B or as B→A is returned whichever order the
            // arguments come in.
            return await db.FriendLinks.FirstOrDefaultAsync(x =>
                (x.RequesterUserId == requesterId && x.AddresseeUserId == addresseeId) ||
                (x.RequesterUserId == addresseeId && x.AddresseeUserId == requesterId), ct);
        }

        /// <summary>
        /// Get 1 friend link by whatever 2 users. Only by UserIds
        /// </summary>
        public async Task<FriendLink?> GetByUsersTrackedAsync(
            string userAId, string userBId,
            CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);

            return await db.FriendLinks.FirstOrDefaultAsync(x =>
                (x.RequesterUserId == userAId && x.AddresseeUserId == userBId)
                || (x.RequesterUserId == userBId && x.AddresseeUserId == userAId), ct);
        }

        public async Task<IReadOnlyList<FriendLink>> GetFriendListAsync(string userId, CancellationToken ct)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);
            // Both user ends are loaded so that callers can show the other party whichever side
            // the given user is on.
            return await db.FriendLinks.AsNoTracking()
                .Include(x => x.Requester)
                .Include(x => x.Addressee)
                .Where(x => x.RequesterUserId == userId || x.AddresseeUserId == userId) // Since either way
                .OrderByDescending(x => x.UpdatedAt)
                .ToListAsync(ct);
        }

        public Task<List<FriendLink>> GetChangedListAsync(string userId, DateTime? since, CancellationToken ct = default)
        {
            return Task.FromResult(new List<FriendLink>());
        }
    }
}
