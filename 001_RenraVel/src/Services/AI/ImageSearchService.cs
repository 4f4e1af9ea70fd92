/*
 * Fetches a single image URL for a keyword from the Unsplash photo search API. It returns the
 * first result's "small" URL, or null when the HTTP call fails or nothing is found.
 */
using System.Net.Http.Json;
using System.Text.Json;

namespace RenraVel.Services.AI;

public class ImageSearchService
{
    private const string UnsplashKey = "你的 UNSPLASH API KEY";
    private const string Endpoint = "https://api.unsplash.com/search/photos";

    public async Task<string?> GetImageUrlAsync(string keyword)
    {
        using var http = new HttpClient();

        // The keyword is escaped for the query string, and per_page=1 requests only one result.
        var url =
            $"{Endpoint}?query={Uri.EscapeDataString(keyword)}&client_id={UnsplashKey}&per_page=1";

        var res = await http.GetAsync(url);
        if (!res.IsSuccessStatusCode)
            return null;

        var json = await res.Content.ReadAsStringAsync();
        var root = JsonDocument.Parse(json).RootElement;

        // GetProperty throws if the response lacks "results", "urls" or "small", so an unexpected
        // JSON shape raises an exception rather than returning null.
        root = root.GetProperty("results");
        if (root.GetArrayLength() == 0)
            return null;
        root = root[0];
        root = root.GetProperty("urls");
        root = root.GetProperty("small");

        return root.GetString();
    }
}
