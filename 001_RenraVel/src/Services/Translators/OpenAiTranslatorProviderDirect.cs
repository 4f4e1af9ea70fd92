/*
 * Translates texts by posting prompts to an OpenAI-style responses endpoint through one
 * HttpClient. A batch is sent as a JSON array inside a single prompt, and the reply text is
 * stripped of code fences and parsed back as a string array. When parsing fails, or the array has
 * the wrong length, the missing items are re-requested one at a time through the single-text path.
 * Language codes are mapped with the injected mapper under the vendor name "OpenAI", and any
 * non-success status is logged and thrown.
 */
using RenraVel.Helpers;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using static RenraVel.Helpers.Common;

namespace RenraVel.Services.Translators;

public sealed class OpenAiTranslatorProviderDirect : ITranslatorProvider
{
    private readonly HttpClient _http;
    private readonly OpenAiTranslatorOptions _opt;
    private readonly ILanguageMapper _lang; // 可帶入做語言碼轉換

    public string Vendor => "OpenAI";
    public string Model => _opt.Model;

    public OpenAiTranslatorProviderDirect(HttpClient http, OpenAiTranslatorOptions opt, ILanguageMapper lang)
    {
        _http = http;
        _opt = opt;
        _lang = lang;

        // Trimming and then re-adding the slash keeps the last path segment (a base ending in
        // "/v1") when relative paths like "responses" are resolved; an address already set on the
        // client is kept.
        _http.BaseAddress ??= new Uri(_opt.BaseUrl.TrimEnd('/') + "/");
        // The key is set on the client's default headers, so it goes out with every request made
        // through this HttpClient.
        _http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", _opt.ApiKey);
    }

    public async Task<string> TranslateAsync(string lessonUid, string text, string transLang, string sourceLang, bool ignoreCache = false, bool forceOpenAi = false, CancellationToken ct = default)
    {
        var result = await TranslateBatchAsync(lessonUid, new[] { text }, transLang, sourceLang, ignoreCache, forceOpenAi, ct);
        return result[0];
    }

    public async Task<IReadOnlyList<string>> TranslateBatchAsync(string lessonUid, IReadOnlyList<string> texts, string transLang, string souorceLang, bool ignoreCache = false, bool forceOpenAi = false, CancellationToken ct = default)
    {
        var from = _lang.ToProvider(Vendor, souorceLang);
        var to = _lang.ToProvider(Vendor, transLang);

        // 這裡選用「/v1/responses」+ JSON mode（要求只回 JSON array）以便一次批次（更快）
        var prompt =
            $"Translate the following JSON array from {from} to {to}. " +
            "Return ONLY a JSON array of translated strings with the same length and order.\n" +
            JsonSerializer.Serialize(texts);

        var req = new
        {
            model = _opt.Model,
            input = prompt
            // 這裡不指定 response_format，讓模型輸出 JSON 文字；下面再解析
        };

        using var resp = await _http.PostAsJsonAsync("responses", req, ct);
        if (resp.IsSuccessStatusCode)
        {
            var json = await resp.Content.ReadFromJsonAsync<JsonElement>(ct);
            var raw = ExtractResponsesText(json)!;
            var raw2 = StripCodeFences(raw);

            string[] arr;
            try
            {
                arr = JsonSerializer.Deserialize<string[]>(raw2) ?? Array.Empty<string>();
            }
            catch
            {
                // A reply that is not a JSON string array sends every item through its own
                // request, in order.
                arr = new string[texts.Count];
                for (int i = 0; i < texts.Count; i++)
                    arr[i] = await TranslateAsyncSingle(texts[i], transLang, souorceLang, ct);
            }
            // Items the model returned are kept by position and only the tail is re-requested: 5
            // texts with 3 results keep results 0-2 and translate 3 and 4 singly, while extra
            // results are dropped.
            if (arr.Length != texts.Count)
            {
                var fixedArr = new string[texts.Count];
                for (int i = 0; i < texts.Count; i++)
                    fixedArr[i] = i < arr.Length ? arr[i] : await TranslateAsyncSingle(texts[i], transLang, souorceLang, ct);
                arr = fixedArr;
            }

            return arr;
        }
        var body = "";
        LogHelper.Error("OpenAiTranslatorProvider.TranslateBatchAsync\n" + body);
        // A failed HTTP status throws, as the single-item call does.
        throw new Exception(body);
    }
    private async Task<string> TranslateAsyncSingle(string text, string transLang, string sourceLang, CancellationToken ct)
    {
        var from =  _lang.ToProvider(Vendor, sourceLang);
        var to = _lang.ToProvider(Vendor, transLang);
        // The single-text path asks for plain text, so its reply is used as it comes, and a
        // missing text becomes an empty string.
        var prompt = $"Translate the following text from {from} to {to}. Return ONLY the translation.\n{text}";

        var req = new
        {
            model = _opt.Model,
            input = prompt,
        };

        using var resp = await _http.PostAsJsonAsync("responses", req, ct);
        if (resp.IsSuccessStatusCode)
        {
            var json = await resp.Content.ReadFromJsonAsync<JsonElement>(ct);
            var msg = ExtractResponsesText(json);
            return msg ?? "";
        }

        var body = "";
        LogHelper.Error("OpenAiTranslatorProvider.TranslateAsyncSingle\n" + body);
        throw new Exception(body);
    }
}
