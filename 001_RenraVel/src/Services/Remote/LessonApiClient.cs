/*
 * Wraps lesson endpoints on the remote API: batch insert, delete, like toggling, like-status
 * queries and a per-course change feed. Writes report the base client's Success flag. The like
 * calls fall back to an unliked status with a count of 0 instead of throwing, so callers always
 * get a non-null object.
 */
using RenraVel.Services.Api;
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;


namespace RenraVel.Services.Remote;

public class LessonApiClient : ILessonApiClient
{
    private readonly IBaseApiClient _client;

    public LessonApiClient(IBaseApiClient client) =>
        _client = client;

    public async Task<bool> BatchInsertAsync(LessonAddItemsDto dto, CancellationToken ct = default)
    {
        var resp = await _client.PostAsync<bool>("/api/lessons/batch", dto, ct);

        return resp.Success;
    }


    public async Task<bool> DeleteAsync(string lessonUid, CancellationToken ct)
    {
        var resp = await _client.PostAsync<bool>($"/api/lessons/delete/{lessonUid}", ct);
        return resp.Success;
    }

    public async Task<LessonLikeStatusDto> ToggleLikeAsync(string lessonUid, CancellationToken ct = default)
    {
        var resp = await _client.PostAsync<LessonLikeStatusDto>($"api/lessonlikes/{lessonUid}/toggle", ct);
        // The failure fallback here has an empty uid, while GetLikeStatusAsync's fallback echoes
        // the requested uid.
        return resp.Success ? resp.Data! : new LessonLikeStatusDto("", false, 0);
    }

    public async Task<LessonLikeStatusDto> GetLikeStatusAsync(string lessonUid, CancellationToken ct = default)
    {
        // The lesson uid travels as the request body, not in the route as it does for the toggle.
        var resp = await _client.PostAsync<LessonLikeStatusDto>($"api/lessonlikes/status", lessonUid, ct);
        return resp.Success ? resp.Data! : new LessonLikeStatusDto(lessonUid, false, 0);
    }

    public async Task<List<LessonLikeStatusDto>> GetLikeStatusBatchAsync(List<string> lessonUids, CancellationToken ct = default)
    {
        var resp = await _client.PostAsync<List<LessonLikeStatusDto>>($"api/lessonlikes/status_batch", lessonUids, ct);
        // A failed batch yields an empty list. A lesson missing from the result may therefore mean
        // either a failed call or no status from the server.
        return resp.Success ? resp.Data! : [];
    }

    public async Task<List<Lesson>> GetChangedListAsync(DateTime? since, string courseUid, CancellationToken ct = default)
    {
        var s = DateTime.SpecifyKind(since.GetValueOrDefault(), DateTimeKind.Utc);
        var url = "api/lessons/changes";

        // courseUid is always sent, and `since` is added only when it has a value, in UTC
        // round-trip form.
        if (since.HasValue)
        {
            url = $"{url}?courseUid={courseUid}&since={Uri.EscapeDataString(s.ToString("o"))}";
        }
        else
        {
            url = $"{url}?courseUid={courseUid}";
        }

        var result = await _client.GetAsync<List<Lesson>>(url, ct);

        return result.Success ? result.Data! : [];
    }
}
