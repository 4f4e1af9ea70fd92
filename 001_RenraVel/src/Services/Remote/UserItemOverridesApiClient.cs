/*
 * Sends a user's per-item overrides to the backend and fetches the overrides of one lesson that
 * changed since a given time. Callers get either a success flag or a list.
 */
using RenraVel.Services.Api;
using Zalrator.Contracts.Shared;
using System.Net.Http.Json;

namespace RenraVel.Services.Remote;

public class UserItemOverridesApiClient : IUserItemOverridesApiClient
{
    private readonly IBaseApiClient _client;

    public UserItemOverridesApiClient(IBaseApiClient client)
    {
        _client = client;
    }

    public async Task<bool> SetOverridesAsync(OverridesDto dto, CancellationToken ct = default)
    {
        var result =  await _client.PostAsync<bool>("/api/lessonitemoverrides/overrides", dto, ct);
        return result.Success;
    }

    public async Task<List<OverrideDto>> GetChangedListAsync(
        DateTime? since,
        string lessonUid,
        CancellationToken ct = default)
    {
        // SpecifyKind only relabels the value as UTC without shifting it, so a local time is sent
        // with its clock digits unchanged. The "o" format then ends in Z, and EscapeDataString
        // encodes the colons.
        var dateSince = DateTime.SpecifyKind(since.GetValueOrDefault(), DateTimeKind.Utc);
        string url = $"api/lessonItemoverrides/changes";
        if (since.HasValue)
        {
            url += $"?lessonUid={lessonUid}&since={Uri.EscapeDataString(dateSince.ToString("o"))}";
        }
        else
        {
            url += $"?lessonUid={lessonUid}";
        }
        var result =
            await _client.GetAsync<List<OverrideDto>>(
            url, ct);
        // A failed call yields an empty list, which looks the same as a result with no changes.
        return result.Success ? result.Data : new List<OverrideDto>();
    }
}
