/*
 * Posts structured-output requests to a "responses" endpoint and deserializes the model's JSON
 * text into T. GenerateAsync builds a system message and a user message plus a strict json_schema
 * format, sends them through BuildRequest, and reads token usage and the model name from the
 * reply. It then deserializes the text of the first "message" output item. GenerateManyAsync fans
 * jobs out to GenerateAsync behind a semaphore. One shared _jsonOpt both writes payloads and reads
 * results.
 */
using System.Net.Http.Json;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Zalrator.Domain.Services
{
    public sealed class AIClient
    {
        private readonly HttpClient _http;
        private readonly string _apiKey;
        /// <summary>
        /// Writes camelCase names and enums as camelCase strings. When reading, it ignores case and
        /// also accepts integer enum values.
        /// </summary>
        private readonly JsonSerializerOptions _jsonOpt = new()
        {
            PropertyNameCaseInsensitive = true,
            Converters = { new JsonStringEnumConverter(JsonNamingPolicy.CamelCase, allowIntegerValues: true) }, 
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            WriteIndented = false
        };

        public AIClient(HttpClient http, string apiKey)
        {
            _http = http;
            _apiKey = apiKey;
            // A base address already set on the caller's HttpClient is kept. The relative
            // "responses" path in BuildRequest resolves against it, so a base address needs a
            // trailing slash.
            if (_http.BaseAddress == null)
                _http.BaseAddress = new Uri("https://api.openai.com/v1/");
        }

        /// <summary>
        /// The bearer header goes on each request, so the shared HttpClient's default headers stay
        /// unchanged.
        /// </summary>
        private HttpRequestMessage BuildRequest(object payload) => new(HttpMethod.Post, "responses")
        {
            Headers = { Authorization = new AuthenticationHeaderValue("Bearer", _apiKey) },
            Content = JsonContent.Create(payload, options: _jsonOpt)
        };
        /// <summary>
        /// Produces {role, content:[{type:"input_text", text}]}, the one content part per message
        /// that GenerateAsync sends.
        /// </summary>
        private static object Message(string role, string text) => new
        {
            role,
            content = new object[] { new { type = "input_text", text } } // ← 用 input_text
        };

        public async Task<ResponsesResult<T>> GenerateAsync<T>(
            object jsonSchema,
            string systemPrompt,
            object userPayload,
            string? model = "gpt-4o-mini",
            double temperature = 0.2,
            int seed = 42,
            TimeSpan? timeout = null,
            CancellationToken ct = default)
        {
            // The system prompt goes first. The user payload passes through ToText, so a string is
            // sent as-is and any other object is sent as JSON.
            var input = new object[]
            {
                Message("system", systemPrompt),
                Message("user",   ToText<T>(userPayload))
            };

            var text = new
            {
                format = new
                {
                    type = "json_schema",
                    name = "StructuredOutput",
                    schema = jsonSchema,
                    strict = true
                }
            };

            // A dictionary is used so the reasoning key can be added only when needed.
            var payload = new Dictionary<string, object?>
            {
                ["model"] = model,
                ["input"] = input,
                ["text"] = text
            };

            // ← 新版建議放在 reasoning 底下
            if (model.Contains("5"))
            {
                // This is added only when the model name contains "5". The default "gpt-4o-mini"
                // has no "5", so it gets no reasoning key.
                payload["reasoning"] = new { effort = "minimal" };
            }
            
            using var req = BuildRequest(payload);

            using var resp = await _http.SendAsync(req, ct);
            var textJson = await resp.Content.ReadAsStringAsync(ct);
            // With a debugger attached, a body that starts with "<" (markup rather than JSON)
            // pauses here before Parse throws on it.
            if (textJson?.TrimStart().StartsWith("<") == true)
            {
                if (System.Diagnostics.Debugger.IsAttached)
                    System.Diagnostics.Debugger.Break();
            }
            // The body is parsed before the status check, so on failure the reply's "error" object
            // becomes the exception message.
            using var doc = JsonDocument.Parse(textJson);
            if (!resp.IsSuccessStatusCode)
            {
                var err = doc.RootElement.GetProperty("error");
                throw new Exception(err.ToString());
            }

            // usage（cached_input_tokens 可能不存在）
            int inTok = 0, outTok = 0, total = 0;
            // This stays null unless the reply has a string "model" property.
            string? modelReturned = null;
            // If usage or any of its counters is missing, that count stays 0.
            if (doc.RootElement.TryGetProperty("usage", out var usage))
            {
                if (usage.TryGetProperty("input_tokens", out var itv))
                    inTok = itv.GetInt32(); // Responses: input_tokens/output_tokens/total_tokens
                if (usage.TryGetProperty("output_tokens", out var otv))
                    outTok = otv.GetInt32();
                if (usage.TryGetProperty("total_tokens", out var ttv))
                    total = ttv.GetInt32();
            }

            // 用 model 的回傳（假如有）
            if (doc.RootElement.TryGetProperty("model", out var m) && m.ValueKind == JsonValueKind.String)
                modelReturned = m.GetString();

            // 解析 output
            // doc.RootElement.output 裡含有 "message" → content[0].text（JSON 字串，符合你 schema）
            var output = doc.RootElement.GetProperty("output");
            JsonElement? msg = null;
            // The first item typed "message" is taken, and items of other types are skipped.
            foreach (var o in output.EnumerateArray())
            {
                if (o.TryGetProperty("type", out var t))
                {
                    var ts = t.GetString();
                    if (ts == "message") { msg = o; break; }
                }
            }
            if (msg == null) throw new InvalidOperationException("No message output found in response.");

            // Only the first content part's text is read. It should hold the schema-shaped JSON
            // that gets deserialized into T.
            var textNode = msg.Value.GetProperty("content")[0].GetProperty("text");
            var rawJson = textNode.GetString()!;

            var data = JsonSerializer.Deserialize<T>(rawJson, _jsonOpt);

            return new ResponsesResult<T>(data, inTok, outTok, total, modelReturned);
        }
        
        public async Task<IReadOnlyList<ResponsesResult<T>>> GenerateManyAsync<T>(
            IReadOnlyList<(object Schema, string System, object Payload, string Model, double Temp, int Seed, TimeSpan? Timeout)> jobs,
            int maxConcurrency = 3,
            int maxRetries = 1,
            CancellationToken ct = default)
        {
            // At most maxConcurrency requests are in flight at once. Task.WhenAll returns results
            // in job order, and an exception from any job surfaces from the awaited call.
            var throttler = new SemaphoreSlim(maxConcurrency);
            return await Task.WhenAll(jobs.Select(async job =>
            {
                await throttler.WaitAsync(ct);
                try
                {
                    return await GenerateAsync<T>(job.Schema, job.System, job.Payload, job.Model, job.Temp, job.Seed, job.Timeout, ct);
                }
                finally
                {
                    // The slot is released in finally, so a failed request does not block the
                    // remaining jobs.
                    throttler.Release();
                }
            }));
        }
        
        private string ToText<T>(object p)
        {
            if (p is string s) return s;      // ← 允許直接給文字
            return JsonSerializer.Serialize(p, _jsonOpt);
        } 
    }
}
