/*
 * Saves one user-language record to the backend and fetches the user's language records that
 * changed since a given time.
 */
using RenraVel.Services.Api;
using Zalrator.Domain.Entities;
using Zalrator.Contracts.Shared;
using System.Net.Http.Json;

namespace RenraVel.Services.Remote;

public class UserLanguageApiClient : IUserLanguageApiClient
{
    private readonly IBaseApiClient _client;

    public UserLanguageApiClient(IBaseApiClient client)
    {
        _client = client;
    }

    public async Task<bool> UpsertAsync(UserLanguageDto dto, CancellationToken ct = default)
    {
        var result = await _client.PostAsync<bool>("/api/user-languages/upsert", dto, ct);
        return result.Success;
    }

    public async Task<List<UserLanguage>> GetChangedListAsync(
        DateTime? since,CancellationToken ct = default)
    {
        // When since is null, MinValue from GetValueOrDefault is never sent, because the query
        // string is left off and the full change list is requested.
        var dateSince = DateTime.SpecifyKind(since.GetValueOrDefault(), DateTimeKind.Utc);
        string url = $"api/user-languages/changes";
        if (since.HasValue)
        {
            url += $"?since={Uri.EscapeDataString(dateSince.ToString("o"))}";
        }
        var result = await _client.GetAsync<List<UserLanguage>>(url,ct);
        // Failure returns an empty list rather than throwing.
        return result.Success ? result.Data : new List<UserLanguage>();
    }

}
