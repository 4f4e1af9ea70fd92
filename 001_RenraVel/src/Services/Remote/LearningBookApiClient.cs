/*
 * Sends learning-book add, rename, archive and delete requests as POST bodies to the remote API,
 * and pulls back the books changed since a given time. Every write reports only the base client's
 * Success flag.
 */
using RenraVel.Services.Api;
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;

namespace RenraVel.Services.Remote;

public class LearningBookApiClient : ILearningBookApiClient
{
    private readonly IBaseApiClient _client;

    public LearningBookApiClient(IBaseApiClient client) =>
        _client = client;


    public async Task<bool> AddBookAsync(LearningBookDto dto, CancellationToken ct = default)
    {
        var resp = await _client.PostAsync<bool>("/api/learningbooks/addbook", dto, ct);
        // The server's bool payload is ignored; only the wrapper's Success flag reaches the
        // caller.
        return resp.Success;
    }

    public async Task<bool> RenameAsync(LearningBookDto dto, CancellationToken ct = default)
    {
        var resp = await _client.PostAsync<bool>("/api/learningbooks/rename", dto, ct);
        return resp.Success;
    }

    public async Task<bool> SetArchivedAsync(LearningBookArchivedDto dto, CancellationToken ct = default)
    {
        var resp = await _client.PostAsync<bool>("/api/learningbooks/archive", dto, ct);
        return resp.Success;
    }

    public async Task<bool> DeleteAsync(LearningBookUidDto dto, CancellationToken ct = default)
    {
        var resp = await _client.PostAsync<bool>("/api/learningbooks/delete", dto, ct);
        return resp.Success;
    }

    public async Task<List<LearningBook>> GetChangedListAsync(DateTime? since, CancellationToken ct = default)
    {
        // SpecifyKind relabels the value as UTC without shifting its clock time, so `since` must
        // already hold a UTC time. When `since` is null this builds a UTC MinValue that is never
        // used.
        var s = DateTime.SpecifyKind(since.GetValueOrDefault(), DateTimeKind.Utc);
        var url = "api/learningbooks/changes";

        if (since.HasValue)
        {
            // For a UTC value the "o" round-trip format keeps the full time and ends in "Z".
            // Escaping turns characters such as ":" into "%3A" so the query string stays intact.
            url = $"{url}?since={Uri.EscapeDataString(s.ToString("o"))}";
        }

        var result = await _client.GetAsync<List<LearningBook>>(url, ct);

        return result.Success ? result.Data! : [];
    }
}
