/*
 * Fetches SRS states changed since a given time from the remote API. A null `since` omits the
 * query string, and a failed call yields an empty list.
 */
using RenraVel.Services.Api;
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;

namespace RenraVel.Services.Remote;

public class SrsStateApiClient : ISrsStateApiClient
{
    private readonly IBaseApiClient _client;

    public SrsStateApiClient(IBaseApiClient client) =>
        _client = client;


    public async Task<List<SrsState>> GetChangedListAsync(DateTime? since, CancellationToken ct = default)
    {
        // `since` must already hold a UTC time, because SpecifyKind only relabels it.
        var s = DateTime.SpecifyKind(since.GetValueOrDefault(), DateTimeKind.Utc);
        var url = "api/srsstates/changes";

        if (since.HasValue)
        {
            url = $"{url}?since={Uri.EscapeDataString(s.ToString("o"))}";
        }

        var result = await _client.GetAsync<List<SrsState>>(url, ct);

        return result.Success ? result.Data! : [];
    }
}
