/*
 * Calls the Azure Translator v3 translate endpoint through a shared HttpClient whose base address
 * and key headers are set once in the constructor. Single texts go through the batch method. It
 * maps app language codes through the language mapper, splits the input into chunks, posts each
 * chunk with retries on throttling, and collects the results in input order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace RenraVel.Services.Translators
{
    public sealed class AzureTranslatorProviderDirect : ITranslatorProvider
    {
        private readonly HttpClient _http;
        private readonly AzureTranslatorOptions _opt;
        private readonly ILanguageMapper _lang;

        public string Vendor => "Azure";
        public string Model => "translator-v3";

        public AzureTranslatorProviderDirect(HttpClient http, AzureTranslatorOptions opt, ILanguageMapper lang)
        {
            _http = http;
            _opt = opt;
            _lang = lang;

            // Base address: e.g., https://api.cognitive.microsofttranslator.com/
            _http.BaseAddress ??= new Uri(_opt.Endpoint.TrimEnd('/') + "/");
            // e.g. "https://api.cognitive.microsofttranslator.com/"

            // Headers once
            _http.DefaultRequestHeaders.Remove("Ocp-Apim-Subscription-Key");
            // Old key and region headers are removed first, so building another instance over the
            // same HttpClient does not stack duplicate header values.
            _http.DefaultRequestHeaders.Remove("Ocp-Apim-Subscription-Region");
            _http.DefaultRequestHeaders.Add("Ocp-Apim-Subscription-Key", _opt.SubscriptionKey);

            // If your key has a specific region (e.g., "eastus2"), add it:
            if (!string.IsNullOrWhiteSpace(_opt.Region))
                _http.DefaultRequestHeaders.Add("Ocp-Apim-Subscription-Region", _opt.Region);
        }

        public async Task<string> TranslateAsync(
            string lessonUid, string text,
            string transLang,            // your app code e.g. en_US / TraditionalChinese
            string sourceLang,
            bool ignoreCache = false, bool forceOpenAi = false,
            CancellationToken ct = default)
        {
            var arr = await TranslateBatchAsync(lessonUid, new[] { text }, transLang, sourceLang, ignoreCache, forceOpenAi, ct);
            return arr[0];
        }

        public async Task<IReadOnlyList<string>> TranslateBatchAsync(
            string lessonUid, IReadOnlyList<string> texts,
            string transLang, string sourceLang,
            bool ignoreCache = false, bool forceOpenAi = false,
            CancellationToken ct = default)
        {
            var from = _lang.ToProvider(Vendor, sourceLang);
            var to = _lang.ToProvider(Vendor, transLang);

            // Both languages are escaped and stay fixed for the whole call, so every chunk is
            // posted to this one relative path.
            var uri = $"translate?api-version=3.0&from={Uri.EscapeDataString(from)}&to={Uri.EscapeDataString(to)}";

            var results = new List<string>(texts.Count);

            // chunk by ~50 items / ~3,000 chars
            foreach (var chunk in Batch(texts, maxCount: 50, maxChars: 3000))
            {
                // The service takes an array of objects with a Text property and answers with one
                // entry per object in the same order. The first translation's text of each entry
                // is what gets kept.
                var payload = chunk.Select(t => new { Text = t }).ToArray();

                // Only 429 and 503 are retried. Any other failure status throws at once through
                // EnsureSuccessStatusCode.
                int attempt = 0;
                while (true)
                {
                    attempt++;
                    using var resp = await _http.PostAsJsonAsync(uri, payload, ct);

                    // Handle rate limit / service availability with backoff
                    if (resp.StatusCode == HttpStatusCode.TooManyRequests ||
                        resp.StatusCode == HttpStatusCode.ServiceUnavailable)
                    {
                        // Without Retry-After the wait is min(30, 2^attempt) seconds: 2, 4, 8, 16,
                        // 30, 30. The sixth throttled reply throws after its wait, so each chunk
                        // gets at most six posts.
                        var wait = GetRetryAfter(resp) ?? TimeSpan.FromSeconds(Math.Min(30, Math.Pow(2, attempt))); // 2s,4s,8s...
                        await Task.Delay(wait, ct);
                        if (attempt >= 6) resp.EnsureSuccessStatusCode(); // give up after a few tries
                        continue;
                    }

                    resp.EnsureSuccessStatusCode();

                    var json = await resp.Content.ReadFromJsonAsync<JsonElement>(ct);
                    foreach (var item in json.EnumerateArray())
                    {
                        results.Add(item.GetProperty("translations")[0].GetProperty("text").GetString() ?? "");
                    }

                    // small pause between successful batches (be nice to the service)
                    await Task.Delay(200, ct);
                    // Leaves the retry loop once this chunk's results are added. A 200 ms pause
                    // comes first, and it also runs after the last chunk.
                    break;
                }
            }

            return results;
        }

        /// <summary>
        /// Reads Retry-After only as whole seconds. A date value or a missing header gives null,
        /// and the exponential wait is used instead.
        /// </summary>
        private static TimeSpan? GetRetryAfter(HttpResponseMessage resp)
        {
            // Honor Retry-After if present (seconds)
            if (resp.Headers.TryGetValues("Retry-After", out var values) &&
                int.TryParse(values.FirstOrDefault(), out var sec))
            {
                return TimeSpan.FromSeconds(sec);
            }
            return null;
        }

        /// <summary>
        /// A new chunk starts before an item when the current chunk already holds maxCount items or
        /// the item would push it past maxChars. With 1,000-char texts, three fit and the fourth
        /// starts a new chunk. A text longer than maxChars still goes out alone, and null counts as
        /// length 0.
        /// </summary>
        private static IEnumerable<IReadOnlyList<string>> Batch(
    IReadOnlyList<string> input, int maxCount, int maxChars)
        {
            var current = new List<string>(maxCount);
            int chars = 0;

            foreach (var t in input)
            {
                int len = t?.Length ?? 0;
                if (current.Count > 0 && (current.Count >= maxCount || chars + len > maxChars))
                {
                    // ToArray copies the chunk, so clearing the list afterwards does not change
                    // what was already yielded.
                    yield return current.ToArray();
                    current.Clear(); chars = 0;
                }
                current.Add(t!);
                chars += len;
            }
            if (current.Count > 0) yield return current.ToArray();
        }


    }
}
