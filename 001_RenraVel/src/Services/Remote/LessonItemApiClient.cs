/*
 * Sends lesson-item word renewals and deletions to the remote API, maps lesson-item uids to the
 * uids of their lessons, and fetches one lesson's items changed since a time.
 */
using RenraVel.Services.Api;
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;
using System.Linq;
using System.Threading;

namespace RenraVel.Services.Remote;
public class LessonItemApiClient : ILessonItemApiClient
{
    private readonly IBaseApiClient _client;

    public LessonItemApiClient(IBaseApiClient client) =>
        _client = client;



    public async Task<bool> RenewLessonWordAsync(RenewLessonWordDto dto, CancellationToken ct)
    {
        var resp = await _client.PostAsync<bool>("/api/lessonitems/renewword", dto, ct);
        return resp.Success;
    }

    public async Task<bool> DeleteLessonItemAsync(LessonItemDto dto, CancellationToken ct)
    {
        var resp = await _client.PostAsync<bool>("/api/lessonitems/delete", dto, ct);
        return resp.Success;
    }

    public async Task<List<string>> ResolveLessonUidsAsync(
        IReadOnlyCollection<string> lessonItemUids,
        CancellationToken ct = default)
    {
        // A null or empty input returns an empty list without any network call.
        if (lessonItemUids is null || lessonItemUids.Count == 0)
            return new List<string>();

        // Blank uids are dropped and duplicates removed with ordinal, case-sensitive comparison,
        // so {"a","A","a"," "} becomes ["a","A"]. If every uid is blank, the request still goes
        // out with an empty list.
        var req = new ResolveLessonUidsRequest
        {
            LessonItemUids = lessonItemUids
                .Where(x => !string.IsNullOrWhiteSpace(x))
                .Distinct(StringComparer.Ordinal)
                .ToList()
        };

        var url = "api/lessonitems/resolve-lesson-uids";

        var resp = await _client.PostAsync<ResolveLessonUidsResponse>(url, req, ct);

        // Only a failed call yields the new empty list; on success the server's list is returned.
        return resp.Success ? resp.Data?.LessonUids! : new List<string>();
    }

    public async Task<List<LessonItem>> GetChangedListAsync(DateTime? since, string lessonUid, CancellationToken ct = default)
    {
        var s = DateTime.SpecifyKind(since.GetValueOrDefault(), DateTimeKind.Utc);
        var url = "api/lessonitems/changes";

        if (since.HasValue)
        {
            url = $"{url}?lessonUid={lessonUid}&since={Uri.EscapeDataString(s.ToString("o"))}";
        }
        else
        {
            url = $"{url}?lessonUid={lessonUid}";
        }
        var result = await _client.GetAsync<List<LessonItem>>(url, ct);

        return result.Success ? result.Data! : [];
    }
}
