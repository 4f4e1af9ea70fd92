/*
 * Fetches language data from the remote API through the shared base client. Each call puts the
 * display language into the route. A failed response becomes a fallback value instead of an
 * exception.
 */
using RenraVel.Services.Api;
using Zalrator.Application.Models;
using Zalrator.Contracts.Shared;
using System.Net.Http;

namespace RenraVel.Services.Remote;

public class LanguageApiClient : ILanguageApiClient
{
    private readonly IBaseApiClient _client;

    public LanguageApiClient(IBaseApiClient client) =>
        _client = client;


    public async Task<LanguageItem?> GetAppLanguageAsync(string displayLang, CancellationToken ct = default)
    {
        var resp = await _client.GetAsync<LanguageItem>($"api/languages/app/{displayLang}", ct);
        // A failed call returns null rather than throwing, so callers must handle a missing
        // language.
        return resp.Success ? resp.Data : null;
    }

    public async Task<List<LanguageItem>> GetAppLanguagesAsync(string displayLang, CancellationToken ct = default)
    {
        var resp = await _client.GetAsync<List<LanguageItem>>($"api/languages/apps/{displayLang}", ct);
        // The list methods return a new empty list on failure, so an empty result looks the same
        // whether the call failed or the server had no languages.
        return resp.Success ? resp.Data! : [];
    }

    public async Task<List<LanguageItem>> GetTargetLanguagesAsync(string displayLang, CancellationToken ct = default)
    {
        var resp = await _client.GetAsync<List<LanguageItem>>($"api/languages/targets/{displayLang}", ct);
        return resp.Success ? resp.Data! : [];
    }

    public async Task<List<LanguageItem>> GetNativeLanguagesAsync(string displayLang, CancellationToken ct = default)
    {
        var resp = await _client.GetAsync<List<LanguageItem>>($"api/languages/natives/{displayLang}", ct);
        return resp.Success ? resp.Data! : [];
    }
}
