/*
 * Implements two ways to run structured AI generation behind IAiResponsesRunner, and a factory
 * that picks one of them. ResponsesRunnerDirect calls AIClient on the device. It then sends one
 * usage record per result through IUsageLogApiClient, marked as not charged. ResponsesRunnerCloud
 * posts the schema, prompts and settings to the platform API under api/{route}/ and deserializes
 * the JSON it gets back into T. AiResponsesRunnerFactory takes the channel, provider and model
 * from its hints, AppSettings.AIChannel or AiOptions, and builds a new runner on each Create call;
 * runners hold only their constructor values.
 */
using Zalrator.Contracts.Shared;
using Zalrator.Domain;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using Zalrator.Domain.Services;
using Zalrator.Domain.ValueObjects;
using RenraVel.Helpers;
using RenraVel.Models;
using RenraVel.Services.Api;
using RenraVel.Services.Remote;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace RenraVel.Services;

/// <summary>
/// Direct 版：
/// - 在裝置端呼叫 Zalrator.Domain.Services.AIClient 取得結果
/// - 完成後「回報」記帳到平台（另送一筆 usage 事件）
/// 註：Direct 本來就**不會**自動記帳，這裡只做「可見性」，不扣點。
/// </summary>
public sealed class ResponsesRunnerDirect : IAiResponsesRunner
{
    /// <summary>
    /// Performs the actual model calls; this runner only fills in defaults around it and reports
    /// usage after it returns.
    /// </summary>
    private readonly AIClient _ai;
    private readonly string _defaultModel;
    private readonly IUsageLogApiClient _usage;
    /// <summary>
    /// Written into every usage record; it stays fixed whatever model is chosen.
    /// </summary>
    private readonly string _providerKey = "openai";

    /// <summary>
    /// defaultModel can arrive as null from the factory when no model is configured; the calls
    /// below then fall back to "gpt-4o-mini".
    /// </summary>
    public ResponsesRunnerDirect(AIClient ai, IUsageLogApiClient usage, string defaultModel = "gpt-4o-mini")
    {
        _ai = ai;
        _usage = usage;
        _defaultModel = defaultModel;
    }

    public async Task<T> GenerateAsync<T>(
        string route, // "ai"(AI服務)、"aiwords"(單字講解)、"aisentences"(句子講解)
        string langTarget,
        string lessonUid,
        object schema,
        string system,
        object user,
        string? model = null,
        double? temperature = null,
        int? seed = null,
        TimeSpan? timeout = null, CancellationToken ct = default)
    {

        // Unset arguments become the default model (or "gpt-4o-mini" if that is null), temperature
        // 0.2, seed 0 and a 60-second timeout; if this call throws, nothing is reported.
        var res = await _ai.GenerateAsync<T>(
            schema, system, user,
            model ?? _defaultModel ?? "gpt-4o-mini", temperature: temperature ?? 0.2, seed: seed ?? 0,
            timeout: timeout ?? TimeSpan.FromSeconds(60), ct);

        // 回報記帳（代表「這次 Direct 請求本來會發生的成本」）
        await _usage.ReportAsync(new AiDirectUsageLogDto
        {
            Channel = "Direct",
            Feature = "llm",
            Provider = _providerKey,
            Model = ShortenModel(res.RawModel ?? (model ?? _defaultModel)),
            TokensIn = res.InputTokens,
            TokensOut = res.OutputTokens,
            LessonUid = lessonUid,
            ChargeApplied = false,
            MetaJson = "{\"source\":\"direct\"}"
        }, ct);

        // The usage record prefers the model name the response reports, passed through
        // ShortenModel. It is awaited before this return, so the caller gets the data only after
        // ReportAsync completes, and an exception there replaces the result.
        return res.Data;
    }

    public async Task<IReadOnlyList<T>> GenerateManyAsync<T>(
        string route, // "ai"(AI服務)、"aiwords"(單字講解)、"aisentences"(句子講解)
        string langTarget,
        string lessonUid,
        IReadOnlyList<(object schema, string system, object user, string model, double temperature, int seed, TimeSpan? timeout)> prompts,
        int maxConcurrency = 3,
        int maxRetries = 1, CancellationToken ct = default)
    {
        // The whole batch finishes before any usage is reported; the concurrency and retry limits
        // go to AIClient unchanged.
        var resList = await _ai.GenerateManyAsync<T>(prompts, maxConcurrency, maxRetries, ct);

        // 回報記帳
        foreach (var res in resList)
        {
            // One record per result, sent one after another; when a response carries no model
            // name, the runner default is used, not the prompt's own model.
            await _usage.ReportAsync(new AiDirectUsageLogDto
            {
                Channel = "Direct",
                Feature = "llm",
                Provider = _providerKey,
                Model = ShortenModel(res.RawModel ?? _defaultModel),
                TokensIn = res.InputTokens,
                TokensOut = res.OutputTokens,
                LessonUid = lessonUid,
                ChargeApplied = false,
                MetaJson = "{\"source\":\"direct-batch\"}"
            }, ct);

        }
        // Only each result's Data is returned, in the order AIClient produced them.
        return resList.Select(x => x.Data).ToList();
    }

    /// <summary>
    /// Strips a trailing date-snapshot suffix so usage records group under the base model name;
    /// blank input maps to "gpt-4o-mini".
    /// </summary>
    private static string ShortenModel(string raw)
    {
        if (string.IsNullOrWhiteSpace(raw)) return "gpt-4o-mini";
        // A dash plus yyyy-MM-dd takes 11 characters, so idx is where that dash would sit. For a
        // 17-character name idx is 6: character 6 must be '-' and characters 7 to 16 must parse,
        // and the name is cut to its first 6 characters. Names of 11 characters or fewer give idx
        // ≤ 0 and are returned unchanged.
        var idx = raw.Length - 11;
        // Exact parsing with the invariant culture keeps names whose tail is digits but not a
        // valid yyyy-MM-dd value.
        if (idx > 0 && raw[idx] == '-' && DateTime.TryParseExact(raw.Substring(idx + 1), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out _)) return raw.Substring(0, idx);
        return raw;
    }
}


/// <summary>
/// Cloud 版：
/// - 直接把 schema/system/user 丟到 API
/// - 本地不做任何點數扣除或記帳
/// </summary>
public sealed class ResponsesRunnerCloud : IAiResponsesRunner
{
    /// <summary>
    /// Every call posts through this client, and its result's Success, Message and Data are checked
    /// after each post.
    /// </summary>
    private readonly IBaseApiClient _api;
    private readonly string _defaultModel;
    private readonly string _defaultProvider;

    /// <summary>
    /// Provider is fixed for the runner's lifetime, while the model given here can be overridden
    /// per call.
    /// </summary>
    public ResponsesRunnerCloud(IBaseApiClient api, string provider, string model)
    {
        _api = api;
        _defaultProvider = provider;
        _defaultModel = model;
    }

    public async Task<T> GenerateAsync<T>(
        string route, // "ai"(AI服務)、"aiwords"(單字講解)、"aisentences"(句子講解)
        string langTarget,
        string lessonUid,
        object schema,
        string system,
        object user,
        string? model = null,
        double? temperature = null,
        int? seed = null,
        TimeSpan? timeout = null, CancellationToken ct = default)
    {
        // Temperature, seed and timeout stay null when not given, so unlike the Direct runner no
        // local defaults are applied.
        var req = new AiGenerateRequest
        {
            Provider = _defaultProvider,
            Model = model ?? _defaultModel,
            LangTarget = langTarget,
            LessonUid = lessonUid,
            Schema = schema,
            System = system,
            User = user,
            Temperature = temperature,
            Seed = seed,
            Timeout = timeout
        };

        // The route picks the endpoint, e.g. route "aiwords" posts to api/aiwords/generate; the
        // body is read as a JsonElement so it can be bound to T afterwards.
        var res = await _api.PostAsync<JsonElement>($"api/{route}/generate", req, ct);
        // A failed response throws with the server's message, or a fixed text when none came back.
        if (!res.Success)
            throw new Exception(res.Message ?? "Cloud generate failed");

        // Property names match case-insensitively, so camelCase JSON binds to PascalCase
        // properties of T.
        return JsonSerializer.Deserialize<T>(res.Data.GetRawText(), new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true
        })!;
    }


    public async Task<IReadOnlyList<T>> GenerateManyAsync<T>(
    string route, // "ai"(AI服務)、"aiwords"(單字講解)、"aisentences"(句子講解)
    string langTarget,
    string lessonUid,
    IReadOnlyList<(object schema, string system, object user, string model, double temperature, int seed, TimeSpan? timeout)> prompts,
    int maxConcurrency = 3,
    int maxRetries = 1, CancellationToken ct = default)
    {
        // Each prompt keeps its own model, temperature, seed and timeout, while provider and
        // lesson id are set once for the whole batch.
        var req = new AiGenerateBatchRequest
        {
            Provider = _defaultProvider,
            LessonUid = lessonUid,
            Items = prompts.Select(p => new AiGenerateBatchItem
            {
                Schema = p.schema,
                System = p.system,
                User = p.user,
                Model = p.model,
                Temperature = p.temperature,
                Seed = p.seed,
                Timeout = p.timeout
            }).ToList(),
            MaxConcurrency = maxConcurrency
        };

        // Expects a JSON array with one element per item; a missing body is treated the same as
        // Success being false.
        var res = await _api.PostAsync<List<JsonElement>>($"api/{route}/generateMany", req, ct);
        if (!res.Success || res.Data is null)
            throw new InvalidOperationException(res.Message ?? "Cloud generateMany failed.");

        // AllowReadingFromString lets numeric properties arrive as JSON strings, e.g. "3" binds to
        // an int field.
        var opts = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowReadingFromString
        };

        // Elements are deserialized in order, so list index i matches response element i.
        var list = new List<T>(res.Data.Count);
        for (int i = 0; i < res.Data.Count; i++)
        {
            var el = res.Data[i];
            var raw = el.GetRawText();
            try
            {
                list.Add(JsonSerializer.Deserialize<T>(raw, opts)!);
            }
            catch (Exception jsonEx)
            {
                // Stops at the first element that fails to bind and drops those already read; the
                // message carries the index, the target type name and the raw element text.
                throw new InvalidOperationException(
                    $"[Cloud] generateMany[{i}] → {typeof(T).Name} 反序列化失敗。\nRaw: {raw}", jsonEx);
            }
        }
        return list;
    }

    /// <summary>
    /// Same batch call as GenerateManyAsync, but the request carries no lesson id or target
    /// language. Numbers must arrive as JSON numbers, and a failed response throws a plain
    /// Exception.
    /// </summary>
    public async Task<IReadOnlyList<T>> GenerateManyAsyncx<T>(
        string route, // "ai"(AI服務)、"aiwords"(單字講解)、"aisentences"(句子講解)
        string lessonUid,
        IReadOnlyList<(object schema, string system, object user, string model, double temperature, int seed, TimeSpan? timeout)> prompts,
        int maxConcurrency = 3,
        int maxRetries = 1, CancellationToken ct = default)
    {
        var req = new AiGenerateBatchRequest
        {
            Provider = _defaultProvider,
            Items = prompts.Select(p => new AiGenerateBatchItem
            {
                Schema = p.schema,
                System = p.system,
                User = p.user,
                Model = p.model,
                Temperature = p.temperature,
                Seed = p.seed,
                Timeout = p.timeout
            }).ToList(),
            MaxConcurrency = maxConcurrency
        };

        var res = await _api.PostAsync<List<JsonElement>>($"api/{route}/generateMany", req, ct);
        if (!res.Success || res.Data is null)
            throw new Exception(res.Message ?? "Cloud batch generate failed");

        var opts = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
        var list = new List<T>(res.Data.Count);

        for (int i = 0; i < res.Data.Count; i++)
        {
            var el = res.Data[i];
            try
            {
                list.Add(JsonSerializer.Deserialize<T>(el.GetRawText(), opts)!);
            }
            catch (Exception jsonEx)
            {
                // The raw text is read again only on failure, so the success path reads each
                // element once.
                var raw = el.GetRawText();

                throw new InvalidOperationException(
                    $"Cloud generateMany[{i}] cannot deserialize to {typeof(T).Name}. Raw: {raw}", jsonEx);
            }
        }

        return list;
    }
}


/// <summary>工廠</summary>
public sealed class AiResponsesRunnerFactory : IAiResponsesRunnerFactory
{
    private readonly AIClient _client;
    private readonly IBaseApiClient _api;
    private readonly AiOptions _opts;
    private readonly IUsageLogApiClient _usage;

    public AiResponsesRunnerFactory(
        AIClient ai, 
        IBaseApiClient api, 
        IUsageLogApiClient usage,
        Microsoft.Extensions.Options.IOptions<AiOptions> opts)
    {
        _client = ai; 
        _api = api;
        _usage = usage;
        // Options are read once here; each runner created later uses these values.
        _opts = opts.Value;
    }

    /// <summary>
    /// Each hint overrides its configured value independently; a new runner is built per call.
    /// </summary>
    public IAiResponsesRunner Create(string? providerHint = null, string? modelHint = null, string? channelOverride = null)
    {
        var channel = channelOverride ?? AppSettings.AIChannel;
        // Ordinal, case-sensitive comparison: only exactly "Direct" selects the device runner, and
        // any other value, including null or "direct", yields the Cloud runner.
        var isDirect = channel == "Direct";

        var provider = providerHint ?? _opts.Provider;
        var model = modelHint ?? _opts.Model;

        // The provider matters only for Cloud; Direct gets just the model, and a null model later
        // falls back to "gpt-4o-mini".
        return isDirect
            ? new ResponsesRunnerDirect(_client, _usage, model)
            : new ResponsesRunnerCloud(_api, provider, model);
    }
}
