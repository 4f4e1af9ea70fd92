/*
 * Shares and unshares lessons through POST calls to the remote API, and fetches the lesson shares
 * changed since a time. The change feed takes no scope parameter other than `since`.
 */
using RenraVel.Services.Api;
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;


namespace RenraVel.Services.Remote;

public class LessonShareApiClient : ILessonShareApiClient
{
    private readonly IBaseApiClient _client;

    public LessonShareApiClient(IBaseApiClient client) =>
        _client = client;

    public async Task<bool> ShareAsync(LessonShareDto dto, CancellationToken ct)
    {
        // Share and unshare send the same dto type and report only the base client's Success flag,
        // not the returned bool.
        var resp = await _client.PostAsync<bool>("/api/lessonshares/share", dto, ct);

        return resp.Success;
    }

    public async Task<bool> UnshareAsync(LessonShareDto dto, CancellationToken ct)
    {
        var resp = await _client.PostAsync<bool>("/api/lessonshares/unshare", dto, ct);
        return resp.Success;
    }
    public async Task<List<LessonShare>> GetChangedListAsync(DateTime? since, CancellationToken ct = default)
    {
        var s = DateTime.SpecifyKind(since.GetValueOrDefault(), DateTimeKind.Utc);
        var url = "api/lessonshares/changes";

        // With `since` null the URL has no query string at all.
        if (since.HasValue)
        {
            url = $"{url}?since={Uri.EscapeDataString(s.ToString("o"))}";
        }

        var result = await _client.GetAsync<List<LessonShare>>(url, ct);

        return result.Success ? result.Data! : [];
    }
}
