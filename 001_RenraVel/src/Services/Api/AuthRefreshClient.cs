/*
 * Exchanges a refresh token for a new AuthResponse through the separate "AuthRaw" HttpClient. The
 * body is parsed as a plain AuthResponse, not a ServiceResult envelope, and nothing is stored
 * here.
 */
using Zalrator.Contracts.Shared;
using System.Net.Http;
using System.Net.Http.Json;

namespace RenraVel.Services.Api;

public sealed class AuthRefreshClient : IAuthRefreshClient
{
    private readonly HttpClient _client;

    public AuthRefreshClient(IHttpClientFactory factory)
    {
        _client = factory.CreateClient("AuthRaw");
    }

    public async Task<ServiceResult<AuthResponse>> RefreshAsync(string refreshToken, CancellationToken ct)
    {
        // The anonymous object is serialized with web defaults, giving a body like
        // {"refreshToken":"…"}.
        using var resp = await _client.PostAsJsonAsync("/auth/refresh", new
        {
            refreshToken
        }, ct);

        // A 401 gives the message "HTTP 401 Unauthorized"; the body is not read.
        if (!resp.IsSuccessStatusCode)
            return ServiceResult<AuthResponse>.Fail($"HTTP {(int)resp.StatusCode} {resp.ReasonPhrase}");

        var data = await resp.Content.ReadFromJsonAsync<AuthResponse>(cancellationToken: ct);
        return data is null
            ? ServiceResult<AuthResponse>.Fail("Empty response.")
            : ServiceResult<AuthResponse>.Ok(data);
    }
}
