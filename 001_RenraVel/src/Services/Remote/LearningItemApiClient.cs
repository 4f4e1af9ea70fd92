/*
 * Pushes learning-item upserts and archive flags to the remote API, and fetches one learning
 * book's items changed since a time. The book uid is always in the query.
 */
using RenraVel.Services.Api;
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;

namespace RenraVel.Services.Remote;

public class LearningItemApiClient : ILearningItemApiClient
{
    private readonly IBaseApiClient _client;

    public LearningItemApiClient(IBaseApiClient client) =>
        _client = client;
    public async Task<bool> UpsertAsync(LearningItemDto dto, CancellationToken ct = default)
    {
        var resp = await _client.PostAsync<bool>("/api/learningitems/upsert", dto, ct);
        return resp.Success;
    }


    public async Task<bool> SetArchivedAsync(LearningItemArchivedDto dto, CancellationToken ct = default)
    {
        // Archiving goes out as PUT, while the upsert above uses POST.
        var resp = await _client.PutAsync<bool>("/api/learningitems/archive", dto, ct);

        return resp.Success;
    }
    public async Task<List<LearningItem>> GetChangedListAsync(DateTime? since, string lbUid, CancellationToken ct = default)
    {
        var s = DateTime.SpecifyKind(since.GetValueOrDefault(), DateTimeKind.Utc);
        var url = "api/learningitems/changes"; 
        // Without `since` the query carries only lbUid, so the server gets no lower time bound.
        // With it, the time is sent as an escaped UTC round-trip string.
        if (since.HasValue)
        {
            url = $"{url}?lbUid={lbUid}&since={Uri.EscapeDataString(s.ToString("o"))}";
        }
        else
        {
            url = $"{url}?lbUid={lbUid}";
        }
        var result = await _client.GetAsync<List<LearningItem>>(url, ct);

        return result.Success ? result.Data! : [];
    }
}
