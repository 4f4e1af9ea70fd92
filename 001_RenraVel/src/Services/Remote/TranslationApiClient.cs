/*
 * Fetches one lesson's translations changed since a given time. The lesson uid is always in the
 * query, and `since` is added only when present, in UTC round-trip form.
 */
using RenraVel.Services.Api;
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;


namespace RenraVel.Services.Remote;

public class TranslationApiClient : ITranslationApiClient
{
    private readonly IBaseApiClient _client;

    public TranslationApiClient(IBaseApiClient client) =>
        _client = client;

    public async Task<List<Translation>> GetChangedListAsync(DateTime? since, string lessonUid, CancellationToken ct = default)
    {
        var s = DateTime.SpecifyKind(since.GetValueOrDefault(), DateTimeKind.Utc);
        var url = "api/translations/changes";

        if (since.HasValue)
        {
            url = $"{url}?lessonUid={lessonUid}&since={Uri.EscapeDataString(s.ToString("o"))}";
        }
        else
        {
            url = $"{url}?lessonUid={lessonUid}";
        }
        var result = await _client.GetAsync<List<Translation>>(url, ct);

        // A failed call yields an empty list rather than an exception.
        return result.Success ? result.Data! : [];
    }
}
