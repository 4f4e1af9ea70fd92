/*
 * Remote subscription calls: subscribe by plan id, cancel, read the current subscription, and list
 * the membership plans on offer.
 */
using RenraVel.Services.Api;
using Zalrator.Domain.Entities;


namespace RenraVel.Services.Remote
{
    public interface ISubscriptionApiClient
    {
        Task<bool> SubscribeAsync(string planId, CancellationToken ct = default);
        Task<bool> CancelAsync(CancellationToken ct = default);

        Task<UserSubscription> GetCurrentAsync(CancellationToken ct = default);
        Task<List<MembershipPlan>> GetPlansAsync(CancellationToken ct = default);
    }
}
