// Part of the server stand-in: text-to-speech. Debian's espeak-ng speaks in
// place of Google's and Azure's voices (a voice "ja-JP-NanamiNeural" or a language "ja" picks
// espeak-ng's voice for that language) and lame encodes the MP3; without lame the audio stays WAV.
// The files are kept in the folder Tts:Folder and served back under /tts/files/. Each call is
// metered and charged by its characters (Metering).
using System.Diagnostics;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Zalrator.Contracts.Helpers;
using Zalrator.Contracts.Shared;
using Zalrator.Domain.ValueObjects;

namespace ZalratorApi;

public static partial class TtsRoutes
{
    public static void MapTtsRoutes(this WebApplication app)
    {
        var folder = Path.Combine(app.Environment.ContentRootPath, app.Configuration["Tts:Folder"] ?? "tts-files");
        Directory.CreateDirectory(folder);

        app.MapPost("/tts/synthesize", async (SynthesizeReq req, ClaimsPrincipal me, HttpRequest http, Metering meter) =>
        {
            if (string.IsNullOrWhiteSpace(req.Text))
                return ApiHost.Error("Nothing to speak.");
            var provider = (req.Provider ?? "google").ToLowerInvariant();
            var refusal = await meter.RefusalAsync(me.Identity.Name, UsageFeature.Tts, provider, req.Model);
            if (refusal != null)
                return refusal;

            var voice = Voice(string.IsNullOrEmpty(req.Voice) ? req.LangTarget : req.Voice);
            var ssml = req.IsSsml
                ? EspeakVoices(req.Text)
                : $"<speak><voice name='{voice}'><prosody rate='{Rate(req.Speed)}'>{req.Text}</prosody></voice></speak>";
            var key = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes($"{voice}|{req.Speed}|{req.Text}")))[..24].ToLowerInvariant();
            var clock = Stopwatch.StartNew();
            var file = await SpeakAsync(ssml, voice, Path.Combine(folder, key));
            var log = await meter.ChargeAsync(me.Identity.Name, UsageFeature.Tts, provider, req.Model,
                new UsageMeasure { CharCount = PlainText(ssml).Length }, req.LessonUid, clock.ElapsedMilliseconds);
            return Results.Ok(new TtsResponse
            {
                Url = $"{http.Scheme}://{http.Host}/tts/files/{Path.GetFileName(file)}",
                AuUsed = log.AuUsed,
                CreditsDeducted = log.CreditsDeducted,
                CacheKey = key,
                Provider = provider,
                Model = req.Model ?? "",
            });
        }).RequireAuthorization();

        // The lesson's sentences in one file, as the app's player would speak them (TtsHelper's SSML).
        app.MapPost("/tts/azure/save", async (SaveLessonReq req, ClaimsPrincipal me, Metering meter) =>
        {
            if (req.Items == null || req.Items.Count == 0)
                return ApiHost.Error("The lesson has no sentences.");
            var refusal = await meter.RefusalAsync(me.Identity.Name, UsageFeature.Tts, "azure", "Neural");
            if (refusal != null)
                return refusal;

            // "google" gives the rate as a factor, which espeak-ng reads; one batch for one file.
            var ssml = EspeakVoices(TtsHelper.BuildSsmlSegments("google", req.Items, req.TargetVoice, req.NativeVoice, int.MaxValue,
                req.Speed, req.RepeatFirst, req.PauseMs, req.PlayNative, req.RepeatLast, req.ByChunk).Single());
            var clock = Stopwatch.StartNew();
            var file = await SpeakAsync(ssml, Voice(req.LangTarget), Path.Combine(folder, "lesson-" + Guid.NewGuid().ToString("N")));
            await meter.ChargeAsync(me.Identity.Name, UsageFeature.Tts, "azure", "Neural",
                new UsageMeasure { CharCount = PlainText(ssml).Length }, req.LessonUid, clock.ElapsedMilliseconds);
            var bytes = await File.ReadAllBytesAsync(file);
            File.Delete(file);
            return Results.File(bytes, ContentType(file));
        }).RequireAuthorization();

        app.MapGet("/tts/files/{name}", (string name) =>
        {
            var path = Path.Combine(folder, Path.GetFileName(name));
            return File.Exists(path) ? Results.File(path, ContentType(path)) : ApiHost.Error("No such audio.", StatusCodes.Status404NotFound);
        }).RequireAuthorization();
    }

    /// <summary>Speaks the SSML into {path}.mp3 (or {path}.wav without lame) and gives the file.</summary>
    private static async Task<string> SpeakAsync(string ssml, string voice, string path)
    {
        var wav = path + ".wav";
        await RunAsync("espeak-ng", ["-m", "-v", voice, "-w", wav], ssml);
        try
        {
            await RunAsync("lame", ["--quiet", "-b", "64", wav, path + ".mp3"], null);
        }
        catch (System.ComponentModel.Win32Exception)
        {
            return wav;
        }
        File.Delete(wav);
        return path + ".mp3";
    }

    private static async Task RunAsync(string program, string[] args, string input)
    {
        var start = new ProcessStartInfo(program) { RedirectStandardInput = true, RedirectStandardError = true };
        foreach (var a in args)
            start.ArgumentList.Add(a);
        using var p = Process.Start(start);
        if (input != null)
            await p.StandardInput.WriteAsync(input);
        p.StandardInput.Close();
        var error = await p.StandardError.ReadToEndAsync();
        await p.WaitForExitAsync();
        if (p.ExitCode != 0)
            throw new InvalidOperationException($"{program} failed: {error}");
    }

    private static string ContentType(string file) => file.EndsWith(".mp3") ? "audio/mpeg" : "audio/wav";

    /// <summary>The app's speed (100 = normal) as the SSML rate factor.</summary>
    private static string Rate(int speed) => Math.Clamp(speed / 100.0, 0.25, 4.0).ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>The SSML's voice names (cloud voices such as "en-US-JennyNeural") as espeak-ng's voices.</summary>
    private static string EspeakVoices(string ssml) => VoiceName().Replace(ssml, m => $"{m.Groups[1].Value}{Voice(m.Groups[2].Value)}{m.Groups[1].Value[^1]}");

    private static string PlainText(string ssml) => System.Net.WebUtility.HtmlDecode(Regex.Replace(ssml, "<[^>]*>", " ")).Trim();

    /// <summary>
    /// espeak-ng's voice for a cloud voice or a language: "en-US-JennyNeural" → "en-us", "zh-TW" →
    /// "cmn", "ja-JP" → "ja"; English when espeak-ng has none.
    /// </summary>
    public static string Voice(string voiceOrLang)
    {
        var parts = (voiceOrLang ?? "").ToLowerInvariant().Split('-', '_');
        var lang = parts[0];
        var region = parts.Length > 1 && parts[1].Length == 2 ? $"{lang}-{parts[1]}" : lang;
        string[] wanted = lang == "zh" ? [region is "zh-hk" or "zh-mo" ? "yue" : "cmn"] : [region, lang];
        return wanted.FirstOrDefault(Installed.Value.Contains) ?? "en";
    }

    private static readonly Lazy<HashSet<string>> Installed = new(() =>
    {
        var start = new ProcessStartInfo("espeak-ng", "--voices") { RedirectStandardOutput = true };
        using var p = Process.Start(start);
        var lines = p.StandardOutput.ReadToEnd().Split('\n').Skip(1);
        p.WaitForExit();
        return lines.Select(l => l.Split(' ', StringSplitOptions.RemoveEmptyEntries)).Where(c => c.Length > 1).Select(c => c[1]).ToHashSet();
    });

    [GeneratedRegex(@"(name\s*=\s*[""'])([^""']*)[""']")]
    private static partial Regex VoiceName();
}
