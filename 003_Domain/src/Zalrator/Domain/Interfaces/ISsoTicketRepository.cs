/*
 * SSO tickets are created for a user with a lifetime, fetched by ticket id as a nullable result,
 * then marked consumed.
 */
using Zalrator.Domain.Entities;
using System.Threading.Tasks;

namespace Zalrator.Domain.Interfaces;

public interface ISsoTicketRepository
{
    Task<SsoTicket> CreateAsync(string userId, TimeSpan lifetime, CancellationToken ct = default);
    Task<SsoTicket?> GetAsync(string ticketId, CancellationToken ct = default);
    Task ConsumeAsync(SsoTicket ticket, CancellationToken ct = default);   // ✅ 소비 처리
}
