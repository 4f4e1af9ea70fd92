/*
 * Toggles the current like on a lesson through the lessons HTTP API and returns the resulting like
 * status, read from the response body with case-insensitive property matching.
 */
using System.Net.Http.Json;
using System.Text.Json;
using System.Runtime.CompilerServices;
using Zalrator.Contracts.Shared;

namespace Zalrator.Application.ApiClient;

public class LessonApiClient
{
    private readonly HttpClient _http;
    private readonly JsonSerializerOptions _jsonOptions;

    public LessonApiClient( HttpClient http ) {
        _http = http;
        _jsonOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true
        };
    }
    async public Task<LessonLikeStatusDto> ToggleLikeAsync( string lessonUid, CancellationToken ct = default )
    {
        // Posts with no body; the relative path is resolved against the HttpClient's BaseAddress.
        var res = await _http.PostAsync($"api/lessons/{lessonUid}/likes/toggle", null, ct);
        res.EnsureSuccessStatusCode();
        var text = await res.Content.ReadAsStringAsync(ct);
        return JsonSerializer.Deserialize<LessonLikeStatusDto>(text, _jsonOptions)!;
    }
}
