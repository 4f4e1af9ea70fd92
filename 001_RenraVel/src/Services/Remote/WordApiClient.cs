/*
 * Fetches the word records that changed on the backend since a given time, or all of them when no
 * time is given.
 */
using RenraVel.Services.Api;
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;
using System.Net.Http.Json;

namespace RenraVel.Services.Remote;

public class WordApiClient : IWordApiClient
{
    private readonly IBaseApiClient _client;
    public WordApiClient(IBaseApiClient client)
    {
        _client = client;
    }

    public async Task<List<Word>> GetChangedListAsync(
        DateTime? since,CancellationToken ct = default)
    {
        // The value is only relabelled as UTC, not converted, before it is formatted with "o" and
        // escaped.
        var dateSince = DateTime.SpecifyKind(since.GetValueOrDefault(), DateTimeKind.Utc);
        string url = $"api/words/changes";
        if (since.HasValue)
        {
            url += $"?since={Uri.EscapeDataString(dateSince.ToString("o"))}";
        }
        var result =
            await _client.GetAsync<List<Word>>(
            url,ct);
        // A failed request gives an empty list.
        return result.Success ? result.Data : new List<Word>();
    }

}
