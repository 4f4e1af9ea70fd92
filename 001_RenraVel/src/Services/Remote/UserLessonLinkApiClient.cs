/*
 * Adds lessons to or removes them from the user's library on the backend, and fetches the library
 * links that changed since a given time. Add and remove differ only in endpoint.
 */
using Zalrator.Domain.Entities;
using Zalrator.Contracts.Shared;
using RenraVel.Services.Api;
using System.Net.Http.Json;

namespace RenraVel.Services.Remote;

public class UserLessonLinkApiClient : IUserLessonLinkApiClient
{
    private readonly IBaseApiClient _client;

    public UserLessonLinkApiClient(IBaseApiClient client)
    {
        _client = client;
    }

    public async Task<bool> AddToMyLibraryAsync(UserLessonLinkDto dto, CancellationToken ct)
    {
        // True means only that the call succeeded; the returned bool itself is not read.
        var result = await _client.PostAsync<bool>("/api/userlessonlinks/add", dto, ct);
        return result.Success ;
    }

    public async Task<bool> RemoveLessonLinkAsync(UserLessonLinkDto dto, CancellationToken ct)
    {
        var result = await _client.PostAsync<bool>("/api/userlessonlinks/remove", dto, ct);
        return result.Success;
    }

    public async Task<List<UserLessonLink>> GetChangedListAsync(
        DateTime? since, CancellationToken ct = default)
    {
        // The time is marked as UTC without conversion and sent in round-trip format. A null since
        // omits the query, so all links are requested.
        var dateSince = DateTime.SpecifyKind(since.GetValueOrDefault(), DateTimeKind.Utc);
        string url = $"api/userlessonlinks/changes";
        if (since.HasValue)
        {
            url += $"?since={Uri.EscapeDataString(dateSince.ToString("o"))}";
        }
        var result =
            await _client.GetAsync<List<UserLessonLink>>(
            url,ct);
        // On failure the caller receives an empty list and cannot tell it apart from no changes.
        return result.Success ? result.Data : new List<UserLessonLink>();
    }
}
