/*
 * Creates, reads and marks consumed SSO tickets in the remote database context. CreateAsync saves
 * a ticket with a fresh GUID string id and an expiry of now plus lifetime. GetAsync reads a ticket
 * without tracking it. ConsumeAsync attaches the ticket it is given and updates only its Consumed
 * and ConsumedAt columns, so an untracked ticket from GetAsync can be passed straight in.
 */
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using Microsoft.EntityFrameworkCore;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Zalrator.Data.Remote
{
    public class SsoTicketRepository : ISsoTicketRepository
    {
        private readonly RemoteDbContext _db;

        public SsoTicketRepository(RemoteDbContext db)
        {
            _db = db;
        }

        public async Task<SsoTicket> CreateAsync(
            string userId,
            TimeSpan lifetime,
            CancellationToken ct = default)
        {
            var ticket = new SsoTicket
            {
                TicketId = Guid.NewGuid().ToString(),
                UserId = userId,
                CreatedAt = DateTime.UtcNow,
                ExpiresAt = DateTime.UtcNow.Add(lifetime),
                Consumed = false
            };

            _db.SsoTickets.Add(ticket);
            await _db.SaveChangesAsync(ct);

            return ticket;
        }

        public Task<SsoTicket?> GetAsync(
            string ticketId,
            CancellationToken ct = default)
        {
            // Resolves to null when no ticket has this id.
            return _db.SsoTickets
                .AsNoTracking()
                .FirstOrDefaultAsync(t => t.TicketId == ticketId, ct);
        }

        public async Task ConsumeAsync(
            SsoTicket ticket,
            CancellationToken ct = default)
        {
            ticket.Consumed = true;
            ticket.ConsumedAt = DateTime.UtcNow;

            // Attach tracks the ticket as Unchanged, so the two IsModified flags make the update
            // write only Consumed and ConsumedAt. Attach throws if the context already tracks
            // another instance with the same key.
            _db.SsoTickets.Attach(ticket);
            _db.Entry(ticket).Property(x => x.Consumed).IsModified = true;
            _db.Entry(ticket).Property(x => x.ConsumedAt).IsModified = true;

            await _db.SaveChangesAsync(ct);
        }
    }
}
