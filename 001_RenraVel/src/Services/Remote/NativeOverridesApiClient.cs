/*
 * Fetches one user's native overrides for one lesson, changed since a given time, from the remote
 * API. A failed call returns an empty list.
 */
using RenraVel.Services.Api;
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;
using System.Net.Http.Json;

namespace RenraVel.Services.Remote;

public class NativeOverridesApiClient : INativeOverridesApiClient
{
    private readonly IBaseApiClient _client;

    public NativeOverridesApiClient(IBaseApiClient client) =>
        _client = client;

    public async Task<List<UserNativeOverride>> GetChangedListAsync(string userId, string lessonUid, DateTime? since, CancellationToken ct = default)
    {
        // The UTC relabel matters only when `since` has a value; otherwise `s` is built but
        // unused.
        var s = DateTime.SpecifyKind(since.GetValueOrDefault(), DateTimeKind.Utc);
        var url = "api/nativeroverrides/changes";

        if (since.HasValue)
        {
            url += $"?user={userId}&&lessonUid={lessonUid}&&since={Uri.EscapeDataString(s.ToString("o"))}";
        }
        else
        {
            url = $"{url}?user={userId}&&lessonUid={lessonUid}";
        }

        var result = await _client.GetAsync<List<UserNativeOverride>>(url, ct);

        return result.Success ? result.Data! : [];
    }
}
