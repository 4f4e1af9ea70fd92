/*
 * Sends a subtitle import request to the server's YouTube import endpoint with a bearer token and
 * returns the parsed import result.
 */
using Zalrator.Contracts.Shared;
using System.Net.Http.Json;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Net.Http;

namespace RenraVel.Services.Remote
{
    public sealed class YouTubeApiClient
    {
        private readonly HttpClient _http;

        public YouTubeApiClient(HttpClient http) => _http = http;

        public async Task<SubtitleImportResult> ImportAsync(string token, SubtitleImportRequest req, CancellationToken ct = default)
        {
            // A relative path like this needs the injected HttpClient to have a base address set.
            using var msg = new HttpRequestMessage(HttpMethod.Post, "/api/youtube/import");
            msg.Content = new StringContent(JsonSerializer.Serialize(req), Encoding.UTF8, "application/json");
            msg.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

            var resp = await _http.SendAsync(msg, ct);
            // A non-success status throws HttpRequestException before the body is read, so error
            // bodies never reach deserialization.
            resp.EnsureSuccessStatusCode();

            var json = await resp.Content.ReadAsStringAsync(ct);
            // The request is serialized with default options, while the response is matched to
            // properties without regard to case.
            var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            return JsonSerializer.Deserialize<SubtitleImportResult>(json, options)!;
        }
    }
}
