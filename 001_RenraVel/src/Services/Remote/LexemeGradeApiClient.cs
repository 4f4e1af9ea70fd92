/*
 * Records per-lexeme grades on the remote API and reads SRS grade maps by lesson, by a set of
 * lesson items, or by one lesson item. Input that fails the local checks returns false or an empty
 * map without a network call.
 */
using RenraVel.Services.Api;
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;
using System;

namespace RenraVel.Services.Remote;


public class LexemeGradeApiClient : ILexemeGradeApiClient
{
    private readonly IBaseApiClient _client;

    public LexemeGradeApiClient(IBaseApiClient client) =>
        _client = client;

    public async Task<bool> UpsertAsync(
       string lexemeKey,
       int grade,
       string? lessonUid,
       string? surface,
       int? start,
       int? end,
       CancellationToken ct = default)
    {
        // Both checks run before any request and report false, the same value as a failed call. A
        // blank key or a grade such as 5, which is in neither allowed range, is rejected; 9
        // passes.
        if (string.IsNullOrWhiteSpace(lexemeKey))
            return false;

        // grade MVP: 1..4 & 8..9
        if (!((grade is >= 1 and <= 4) || (grade is 8 or 9)))
            return false;

        var dto = new LexemeGradeUpsertRequest(lexemeKey, grade, lessonUid, surface, null, null);

        var resp = await _client.PostAsync<bool>("api/lexeme-grades/upsert", dto, ct);
        return resp.Success;
    }

    public async Task<LexemeMapByLessonResponse?> GetSrsMapByLessonAsync(string lessonUid, bool globalColor, CancellationToken ct = default)
    {
        // bool.ToString gives "True" or "False", so it is lower-cased to put "true" or "false" in
        // the query.
        var resp = await _client.GetAsync<LexemeMapByLessonResponse>($"api/lexeme-grades/srs-map/by-lesson/{lessonUid}?globalColor={globalColor.ToString().ToLower()}", ct);
        return resp.Success ? resp.Data! : null;
    }

    public async Task<Dictionary<string, int>> GetSrsMapByLessonItemsAsync(string langTarget, IReadOnlyList<string> lessonItemUids, bool globalColor, CancellationToken ct = default)
    {
        // An empty uid list returns an empty map without calling the server.
        if (lessonItemUids.Count == 0)
        {
            return new Dictionary<string, int>();
        }
        var dto = new LexemeMapByLessonItemsRequest(langTarget, lessonItemUids, globalColor);

        var resp = await _client.PostAsync<LexemeMapByLessonItemsResponse>("api/lexeme-grades/srs-map/by-lesson-items", dto, ct);

        // A failed call, or a success whose Data or Map is null, yields an empty dictionary.
        return resp.Success ? resp.Data!?.Map ?? [] : [];
    }

    public async Task<LexemeMapResponse?> GetSrsMapAsync(string lessonItemUid, CancellationToken ct = default)
    {
        var resp = await _client.GetAsync<LexemeMapResponse>($"api/lexeme-grades/srs-map/{lessonItemUid}", ct);
        return resp.Success ? resp.Data! : null;
    }

}
