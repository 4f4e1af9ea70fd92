/*
 * Manages a subscription looked up by user id alone: added, updated, fetched as a nullable result,
 * or cancelled with a bool outcome.
 */
using Zalrator.Domain.Entities;

namespace Zalrator.Domain.Interfaces;

using System.Threading;
using System.Threading.Tasks;

public interface IUserSubscriptionRepository
{
    Task AddAsync(UserSubscription entity, CancellationToken ct);
    Task UpdateAsync(UserSubscription entity, CancellationToken ct = default);
    Task<UserSubscription?> GetAsync(string userId, CancellationToken ct = default);
    Task<bool> CancelAsync(string userId, CancellationToken ct = default);
}
