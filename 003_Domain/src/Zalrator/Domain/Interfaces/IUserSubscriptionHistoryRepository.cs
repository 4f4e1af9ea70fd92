/*
 * Records a user's subscription history entries and lists them per user. Another call returns the
 * current entry, filtered by a needPay flag, and another checks access to a named feature.
 */
using Zalrator.Domain.Entities;

namespace Zalrator.Domain.Interfaces;

using System.Threading;
using System.Threading.Tasks;

public interface IUserSubscriptionHistoryRepository
{
    Task AddAsync(UserSubscriptionHistory entity, CancellationToken ct);
    Task<UserSubscriptionHistory?> GetCurrentAsync(string userId, bool needPay, CancellationToken ct = default);
    Task<bool> CheckFeatureAccessAsync(string userId, string feature, CancellationToken ct = default);
    Task<List<Entities.UserSubscriptionHistory>> GetByUserAsync(string userId, CancellationToken ct);
}
