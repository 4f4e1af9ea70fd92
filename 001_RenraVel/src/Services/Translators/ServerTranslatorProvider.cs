/*
 * Translates texts through the app's server API, with a local cache in front. Each text in a batch
 * is first checked against the cache, then only the misses are sent in one request. Each server
 * result is written back to its original position and stored in the cache under the current user.
 * forceOpenAi skips the cache read and pins the provider and model sent to the server, while
 * ignoreCache skips the local read and is passed on to the server.
 */
using RenraVel.Models;
using RenraVel.Services.Api;
using Zalrator.Contracts.Shared;
using Zalrator.Data;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using System;
using System.Net.Http.Json;

namespace RenraVel.Services.Translators;

public sealed class ServerTranslatorProvider : ITranslatorProvider
{
    private readonly IBaseApiClient _client;
    private readonly string? _providerHint;
    private readonly string? _modelHint;
    private readonly ITranslatedTextCacheRepository _localCache;

    public string Vendor => "Cloud";
    public string Model => _modelHint ?? "";
    public ServerTranslatorProvider(
        IBaseApiClient clien,
        ITranslatedTextCacheRepository localCache, 
        string? providerHint = null,
        string? modelHint = null)
    {
        _client = clien;
        _localCache = localCache;
        _providerHint = providerHint;
        _modelHint = modelHint;
    }
    public async Task<string> TranslateAsync(
        string lessonUid, 
        string text,
        string transLang, 
        string sourceLang,
        bool ignoreCache = false,
        bool forceOpenAi = false,
        CancellationToken ct = default)
    {
        var result = await TranslateBatchAsync(lessonUid, new[] { text }, transLang, sourceLang, ignoreCache, forceOpenAi, ct);
        // Returns an empty string when the batch gives nothing back for the single text.
        return result.Count > 0 ? result[0] : string.Empty;
    }

    public async Task<IReadOnlyList<string>> TranslateBatchAsync(
        string lessonUid,
        IReadOnlyList<string> texts,
        string transLang,
        string sourceLang,
        bool ignoreCache = false,
        bool forceOpenAi = false, // UI：此逗「重新翻譯」會帶這個
        CancellationToken ct = default)
    {
        if (texts.Count == 0) return Array.Empty<string>();

        // A blank source language becomes "auto" for cache lookups and writes, while the server
        // request below sends null instead.
        var from = string.IsNullOrWhiteSpace(sourceLang) ? "auto" : sourceLang;
        var to = transLang;

        var results = new string[texts.Count];
        var misses = new List<int>();

        // 1) 本機 cache
        if (!ignoreCache && !forceOpenAi)
        {
            // Misses keep an empty string as their result until the server fills them, so they
            // stay empty if the request fails.
            for (int i = 0; i < texts.Count; i++)
            {
                var src = texts[i] ?? string.Empty;
                var hit = await _localCache.GetAsync(src, from, to, ct);
                if (hit != null)
                    results[i] = hit.TranslatedText;
                else
                {
                    results[i] = string.Empty;
                    misses.Add(i);
                }
            }
        }
        else
        {
            for (int i = 0; i < texts.Count; i++)
            {
                results[i] = string.Empty;
                misses.Add(i);
            }
        }

        // 2) server 翻譯 miss
        if (misses.Count > 0)
        {
            // Example: for texts [a, b, c] with only b cached, misses is [0, 2], the request
            // carries [a, c], and replies [A, C] give results [A, b's cached text, C].
            var missSrcList = misses.Select(i => texts[i] ?? string.Empty).ToArray();

            var req = new TranslateRequest
            {
                LessonUid = lessonUid,
                From = string.IsNullOrWhiteSpace(sourceLang) ? null : sourceLang,
                To = transLang,
                Items = missSrcList.Select(t => new TranslateItem(t)).ToList(),
                Provider = _providerHint,
                Model = _modelHint,
                ForceOpenAi = forceOpenAi,
                IgnoreCache = ignoreCache || forceOpenAi
            };

            // Forcing overrides any provider and model hints given at construction.
            if (forceOpenAi)
            {
                req.IgnoreCache = true;
                req.Provider = "OpenAi";
                req.Model = Helpers.AppSettings.DefaultTranslatorAIModel;
            }
            var resp = await _client.PostAsync<TranslateResponse>("api/translator", req, ct);
            if (resp.Success && resp.Data != null)
            {
                var missDsts = resp.Data.Items.Select(d => d.Dst ?? string.Empty).ToArray();

                // The j-th reply item is paired with the j-th miss, so results rely on the server
                // keeping item order and count.
                for (int j = 0; j < misses.Count; j++)
                {
                    var idx = misses[j];
                    var src = texts[idx] ?? string.Empty;
                    var dst = missDsts[j];
                    results[idx] = dst;

                    // The cache labels the row "openai" when forced and otherwise uses the
                    // provider hint or "server", along with the model that was requested.
                    var provider = forceOpenAi ? "openai" : (req.Provider ?? "server");
                    var model = req.Model; // 若 server 回傳 Usage/Model，可覆寫成實際值

                    //Do Local Cache
                    try
                    {
                        // A failed cache write is logged and the loop continues, so the
                        // translation is still returned.
                        await _localCache.SetAsync(UserSession.Instance.UserId, src, from, to, dst, provider, model, ct);
                    }
                    catch (Exception ex)
                    {
                        Helpers.LogHelper.Error("翻譯LocalCache Fail:" + ex.Message + ex.InnerException?.Message);
                    }
                }
            }
        }

        return results;
    }
}
