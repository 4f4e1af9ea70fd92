using RenraVel.Services.Api;
using Zalrator.Contracts.Shared;
using System.Threading;
using System.Threading.Tasks;

namespace RenraVel.Infrastructure;

/// <summary>
/// Posts analytics events to the server, which answers with a bare TrackEventResponse.
/// </summary>
public sealed class AnalyticsApiClient : IAnalyticsApiClient
{
    private readonly IBaseApiClient _client;

    public AnalyticsApiClient(IBaseApiClient client)
    {
        _client = client;
    }

    public Task<ServiceResult<TrackEventResponse>> TrackAsync(AnalyticsEventDto req, CancellationToken ct = default)
    {
        return _client.PostAsync<TrackEventResponse>("api/analytics/track", req, ct);
    }
}
