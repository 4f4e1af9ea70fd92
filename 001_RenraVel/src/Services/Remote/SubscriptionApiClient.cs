/*
 * Subscribes to and cancels membership plans, and reads the current subscription and the plan list
 * from the remote API.
 */
using RenraVel.Services.Api;
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;
using System.Net.Http.Json;

namespace RenraVel.Services.Remote;

public class SubscriptionApiClient : ISubscriptionApiClient
{
    private readonly IBaseApiClient _client;

    public SubscriptionApiClient(IBaseApiClient client) =>
        _client = client;


    public async Task<bool> SubscribeAsync(string planId, CancellationToken ct = default)
    {
        var result = await _client.PostAsync<bool>($"api/subscriptions/subscribe/{planId}", ct);
        // Only the base client's Success flag is returned; the bool payload is ignored.
        return result.Success;
    }

    public async Task<bool> CancelAsync(CancellationToken ct = default)
    {
        var result = await _client.PostAsync<bool>($"api/subscription/cancel", null, default);
        return result.Success;
    }

    public async Task<UserSubscription> GetCurrentAsync(CancellationToken ct = default)
    {
        var result = await _client.GetAsync<UserSubscription>("api/subscriptions/current", ct);
        // Unlike the other reads here, a failed call throws with the server's message instead of
        // returning a fallback, so callers must catch it.
        if (!result.Success) throw new Exception(result.Message);

        return result.Data!;
    }


    public async Task<List<MembershipPlan>> GetPlansAsync(CancellationToken ct = default)
    {
        var result = await _client.GetAsync<List<MembershipPlan>>($"api/subscriptions/plans", ct);

        // A failed plan fetch returns an empty list, just like an empty plan catalog.
        return result.Success ? result.Data! : [];
    }
}
