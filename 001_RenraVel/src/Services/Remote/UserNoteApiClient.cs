/*
 * Saves one user note to the backend and fetches the notes of one lesson that changed since a
 * given time.
 */
using RenraVel.Services.Api;
using Zalrator.Contracts.Shared;
using System.Net.Http.Json;
using Zalrator.Domain.Entities;

namespace RenraVel.Services.Remote;

public class UserNoteApiClient : IUserNoteApiClient
{
    private readonly IBaseApiClient _client;

    public UserNoteApiClient(IBaseApiClient client)
    {
        _client = client;
    }

    public async Task<bool> SaveAsync(UserNoteDto dto, CancellationToken ct = default)
    {
        var result = await _client.PostAsync<bool>("/api/usernotes/save", dto, ct);
        return result.Success;
    }

    public async Task<List<UserNote>> GetChangedListAsync(
        string lessonUid, DateTime? since, CancellationToken ct = default)
    {
        // lessonUid is always sent. since is added only when present, marked as UTC without
        // conversion and escaped in round-trip format.
        var dateSince =DateTime.SpecifyKind(since.GetValueOrDefault(), DateTimeKind.Utc);
        string url = $"api/usernotes/changes";
        if (since.HasValue)
        {
            url += $"?lessonUid={lessonUid}&since={Uri.EscapeDataString(dateSince.ToString("o"))}";
        }
        else
        {
            url += $"?lessonUid={lessonUid}";
        }
        var result =
            await _client.GetAsync<List< UserNote >>(
            url,ct);
        // An unsuccessful call produces an empty list instead of an exception.
        return result.Success ? result.Data : new List<UserNote>();
    }

}
