// Part of the server stand-in: the cloud work behind the server,
// as plain stand-ins computed from the request. Translation gives the source text marked with the
// target language ("[ja] Good morning."), detection goes by Unicode script, lookup answers from the
// stored words, and the AI routes answer the JSON schema the app sends (SchemaAnswers). Each AI and
// translation call is metered and charged (Metering).
using System.Diagnostics;
using System.Security.Claims;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Zalrator.Application.Helpers;
using Zalrator.Application.Services;
using Zalrator.Contracts.Shared;
using Zalrator.Data;
using Zalrator.Data.Remote;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Options;
using Zalrator.Domain.ValueObjects;

namespace ZalratorApi;

/// <summary>
/// Handles the app's translation, language detection, lookup, usage recording and AI generation
/// calls, and every route requires authorization. Each charged route follows the same order: it
/// asks Metering for a refusal and returns that as the reply if there is one, then computes the
/// answer, then charges for the measured characters or estimated tokens. The batch route checks
/// every distinct model before it generates anything, so one refused model stops the whole batch
/// before any charge is made.
/// </summary>
public static class CloudRoutes
{
    public static void MapCloudRoutes(this WebApplication app)
    {
        app.MapPost("/api/translator", async (TranslateRequest req, ClaimsPrincipal me, Metering meter) =>
        {
            if (string.IsNullOrWhiteSpace(req.To) || req.Items == null || req.Items.Count == 0)
                return ApiHost.Error("Nothing to translate.");
            var provider = req.ForceOpenAi ? "openai" : (req.Provider ?? "azure").ToLowerInvariant();
            var refusal = await meter.RefusalAsync(me.Identity.Name, UsageFeature.Translator, provider, req.Model);
            if (refusal != null)
                return refusal;

            var items = req.Items.Select(i => new TranslateResultItem { Src = i.Text ?? "", Dst = Translate(i.Text ?? "", req.From, req.To) }).ToList();
            var chars = items.Sum(i => i.Src.Length);
            var log = await meter.ChargeAsync(me.Identity.Name, UsageFeature.Translator, provider, req.Model,
                new UsageMeasure { CharCount = chars }, req.LessonUid);
            // Cost is what the call cost the user, in credits.
            return Results.Ok(new TranslateResponse(items, chars, log.CreditsDeducted));
        }).RequireAuthorization();

        app.MapPost("/api/translate/detect", (DetectRequest req) => Results.Ok(new DetectResponse(Detect(req.Text)))).RequireAuthorization();

        app.MapPost("/api/lookup", LookupAsync).RequireAuthorization();

        app.MapPost("/api/usage/record-direct", async (AiDirectUsageLogDto dto, ClaimsPrincipal me, Metering meter, AiUsageRepository usage, AiPricingOptions pricing) =>
        {
            // The app made the call itself: it is priced for the record, not charged.
            var priced = await meter.PriceAsync(me.Identity.Name, UsageFeature.Llm, dto.Provider ?? "openai", dto.Model,
                new UsageMeasure { InputTokens = dto.TokensIn, OutputTokens = dto.TokensOut }, dto.LessonUid, metaJson: dto.MetaJson);
            await usage.AddDirectAsync(new AiDirectUsageLog
            {
                UserId = me.Identity.Name,
                Feature = dto.Feature ?? "llm",
                Provider = dto.Provider ?? "openai",
                Model = dto.Model ?? "",
                Channel = dto.Channel ?? "Direct",
                LessonUid = dto.LessonUid,
                TokensIn = dto.TokensIn,
                TokensOut = dto.TokensOut,
                AuComputed = priced.AuUsed,
                AuCharged = 0,
                ChargeApplied = false,
                CostUsd = CurrencyConverter.Convert(priced.Cost, priced.Currency, "USD", pricing.Currency.FxRates),
                MetaJson = dto.MetaJson,
            });
            return Results.Ok(true);
        }).RequireAuthorization();

        foreach (var route in new[] { "ai", "aiwords" })
            app.MapPost($"/api/{route}/generate", async (AiGenerateRequest req, ClaimsPrincipal me, Metering meter, RemoteDbContext db) =>
            {
                var (provider, model) = ((req.Provider ?? "openai").ToLowerInvariant(), req.Model);
                var refusal = await meter.RefusalAsync(me.Identity.Name, UsageFeature.Llm, provider, model);
                if (refusal != null)
                    return refusal;
                var answer = await GenerateAsync(meter, me.Identity.Name, provider, req.LessonUid, req.Schema, req.System, req.User, model, req.LangTarget);
                if (route == "aiwords")
                    answer = await WithWordIdsAsync(answer, req.LangTarget, db);
                return Results.Text(answer, "application/json");
            }).RequireAuthorization();

        app.MapPost("/api/ai/generateMany", async (AiGenerateBatchRequest req, ClaimsPrincipal me, Metering meter) =>
        {
            var provider = (req.Provider ?? "openai").ToLowerInvariant();
            foreach (var model in req.Items.Select(i => i.Model).Distinct())
            {
                var refusal = await meter.RefusalAsync(me.Identity.Name, UsageFeature.Llm, provider, model);
                if (refusal != null)
                    return refusal;
            }
            var answers = new List<string>();
            foreach (var item in req.Items)
                answers.Add(await GenerateAsync(meter, me.Identity.Name, provider, req.LessonUid, item.Schema, item.System, item.User, item.Model));
            return Results.Text("[" + string.Join(",", answers) + "]", "application/json");
        }).RequireAuthorization();
    }

    /// <summary>The stand-in translation: the text marked with the language it was asked in.</summary>
    public static string Translate(string text, string from, string to)
        => string.IsNullOrWhiteSpace(text) || string.Equals(from, to, StringComparison.OrdinalIgnoreCase) ? text : $"[{to}] {text}";

    /// <summary>
    /// The language of the script most letters are in: kana is Japanese even among kanji, Han
    /// alone is Chinese (Traditional, the app's first Chinese), Latin is English.
    /// </summary>
    public static string Detect(string text)
    {
        var counts = new Dictionary<string, int>();
        foreach (var ch in text ?? "")
        {
            var lang = ch switch
            {
                >= '\u3040' and <= '\u30FF' => "ja",
                >= '\uAC00' and <= '\uD7AF' or >= '\u1100' and <= '\u11FF' => "ko",
                >= '\u4E00' and <= '\u9FFF' or >= '\u3400' and <= '\u4DBF' => "zh-TW",
                >= '\u0400' and <= '\u04FF' => "ru",
                >= '\u0600' and <= '\u06FF' => "ar",
                >= '\u0E00' and <= '\u0E7F' => "th",
                >= '\u0590' and <= '\u05FF' => "he",
                >= '\u0370' and <= '\u03FF' => "el",
                >= '\u0900' and <= '\u097F' => "hi",
                _ when char.IsLetter(ch) => "en",
                _ => null,
            };
            if (lang != null)
                counts[lang] = counts.GetValueOrDefault(lang) + 1;
        }
        if (counts.ContainsKey("ja"))
            return "ja";
        return counts.Count == 0 ? "" : counts.MaxBy(x => x.Value).Key;
    }

    /// <summary>The stored senses of a word: its form or lemma leads to the lexeme, its words are the senses.</summary>
    private static async Task<IResult> LookupAsync(LookupRequest req, RemoteDbContext db)
    {
        var surface = (req.Surface ?? "").Trim();
        if (surface.Length == 0)
            return ApiHost.Error("Nothing to look up.");
        var norm = LexemeHelper.NormalizeSurface(surface);
        var lexemeId = await db.WordForms.Where(f => f.LangTarget == req.LangTarget && f.FormTextNorm == norm).Select(f => f.LexemeId).FirstOrDefaultAsync()
            ?? await db.WordLexemes.Where(l => l.LangTarget == req.LangTarget && l.Lemma.ToLower() == norm).Select(l => l.LexemeId).FirstOrDefaultAsync();
        var lexeme = lexemeId == null ? null : await db.WordLexemes.FirstOrDefaultAsync(l => l.LexemeId == lexemeId);
        var words = lexeme == null ? [] : await db.Words
            .Where(w => w.LexemeId == lexeme.LexemeId && w.LangNative == req.LangNative && !w.IsToDelete)
            .OrderBy(w => w.SenseIndex).ToListAsync();
        var lemma = lexeme?.Lemma ?? surface;
        return Results.Ok(new DictEntry
        {
            Provider = "Stored",
            LangTarget = req.LangTarget,
            LangNative = req.LangNative,
            LexemeKey = LexemeHelper.MakeLexemeKey(req.LangTarget, surface, lemma),
            LexemeId = lexeme?.LexemeId ?? "",
            Surface = surface,
            Lemma = lemma,
            Ipa = words.Select(w => w.IPA).FirstOrDefault(i => !string.IsNullOrEmpty(i)) ?? "",
            Senses = words.Select((w, i) => new DictionarySense
            {
                PartOfSpeech = w.PartOfSpeech ?? "",
                Meaning = w.NativeMeaning ?? "",
                Definition = w.Definition ?? "",
                SenseKey = w.WordId,
                SenseIndex = w.SenseIndex ?? i,
                Confidence = (double?)w.Confidence,
                Examples = string.IsNullOrEmpty(w.Example) ? [] : [new DictionaryExample { Source = w.Example, Translation = w.ExampleTranslated ?? "" }],
            }).ToList(),
        });
    }

    /// <summary>
    /// The ids the backend gives each generated word (WordItem: "由後端生成"): the stored lexeme of its
    /// lemma in that language, else the lexeme key of the lemma ("en:walk"), the same on every call.
    /// </summary>
    private static async Task<string> WithWordIdsAsync(string answer, string langTarget, RemoteDbContext db)
    {
        var reply = System.Text.Json.Nodes.JsonNode.Parse(answer);
        foreach (var word in reply["words"]?.AsArray() ?? [])
        {
            var lemma = LexemeHelper.NormalizeSurface((string)word["lemma"] is { Length: > 0 } l ? l : (string)word["target"] ?? "");
            word["lexeme_id"] = await db.WordLexemes.Where(x => x.LangTarget == langTarget && x.Lemma == lemma).Select(x => x.LexemeId).FirstOrDefaultAsync()
                ?? LexemeHelper.MakeLexemeKey(langTarget, lemma);
            word["word_id"] = Guid.NewGuid().ToString();
        }
        return reply.ToJsonString();
    }

    /// <summary>Answers one prompt and charges it; a token is taken as four characters.</summary>
    private static async Task<string> GenerateAsync(Metering meter, string userId, string provider, string lessonUid,
        object schema, string system, object user, string model, string langTarget = null)
    {
        var clock = Stopwatch.StartNew();
        var userJson = JsonSerializer.Serialize(user);
        var answer = SchemaAnswers.Answer(JsonSerializer.SerializeToElement(schema), system ?? "", JsonSerializer.SerializeToElement(user), langTarget);
        var tokens = new UsageMeasure
        {
            InputTokens = ((system ?? "").Length + userJson.Length + 3) / 4,
            OutputTokens = (answer.Length + 3) / 4,
        };
        await meter.ChargeAsync(userId, UsageFeature.Llm, provider, model, tokens, lessonUid, clock.ElapsedMilliseconds,
            "{\"source\":\"stand-in\"}");
        return answer;
    }
}
