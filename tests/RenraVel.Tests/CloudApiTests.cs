/*
 * Checks that translation, speech and AI calls made through the app's own clients reach the test
 * server, come back in the expected shape, and leave one usage row per call with credits deducted.
 * Each test first creates a guest that holds a known balance. After the call, it reads that
 * guest's balance and usage rows straight from the server database. The overdrawn test checks that
 * the app refuses without asking the server, and that the server refuses when the app's cached
 * balance is high.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using RenraVel.Handler;
using RenraVel.Models;
using RenraVel.Services;
using RenraVel.Services.Api;
using RenraVel.Services.Remote;
using RenraVel.Services.Translators;
using Zalrator.Contracts.Shared;
using Zalrator.Data;
using Zalrator.Domain.Entities;

namespace RenraVel.Tests;

/// <summary>The stand-in's translation, TTS and AI routes through the app's own clients, metered and charged.</summary>
[Collection("app")]
public sealed class CloudApiTests(AppFixture fx)
{
    /// <summary>A new guest signed in with the test's own credits.</summary>
    private async Task<string> GuestWithCreditsAsync(decimal credits)
    {
        // Each guest is new, so its usage rows and balance are separate from those left by other
        // tests in the shared collection.
        var guest = await fx.Get<AuthApiClient>().AutoRegisterAsync("A", default);
        using var scope = fx.Server.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<RemoteDbContext>();
        db.UserCredits.Add(new UserCredit { UserId = guest.Data.UserId, CurrentCredits = credits });
        await db.SaveChangesAsync();
        // Zeroes the app's cached session balance, because the overdrawn test leaves it at 100 and
        // the session is shared by all tests in the collection.
        UserSession.Instance.Balance = 0;
        return guest.Data.UserId;
    }

    /// <summary>
    /// SingleAsync throws if the user has no credit row or more than one, so a call that created or
    /// lost a credit row fails here.
    /// </summary>
    private async Task<(decimal Balance, List<AiUsageLog> Usage)> ServerSideAsync(string userId)
    {
        using var scope = fx.Server.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<RemoteDbContext>();
        return ((await db.UserCredits.SingleAsync(x => x.UserId == userId)).CurrentCredits,
            await db.AiUsageLogs.Where(x => x.UserId == userId).ToListAsync());
    }

    [Fact]
    public async Task A_translation_comes_back_by_position_and_its_usage_row_is_charged()
    {
        var userId = await GuestWithCreditsAsync(5);
        // The "Cloud" channel sends the request through the server, which is what makes the call
        // metered.
        var translator = fx.Get<ITranslatorProviderFactory>().Create("Azure", null, "Cloud");

        // ignoreCache makes the call reach the server, so there is a usage row even if an earlier
        // run cached these lines.
        var got = await translator.TranslateBatchAsync("lesson-t", ["Good morning.", "See you."], "ja", "en", ignoreCache: true);

        Assert.Equal(["[ja] Good morning.", "[ja] See you."], got);
        var (balance, usage) = await ServerSideAsync(userId);
        var row = Assert.Single(usage);
        // CharCount is the sum of the input lengths: "Good morning." has 13 characters and "See
        // you." has 8, giving 21.
        Assert.Equal(("Translator", "azure", 21, "FREE"), (row.Feature, row.Provider, row.CharCount, row.PlanCode));
        Assert.True(row.CreditsDeducted > 0);
        // The deduction on the single row must account for the whole change in balance.
        Assert.Equal(5 - row.CreditsDeducted, balance);
    }

    [Fact]
    public async Task Speech_and_a_lesson_saved_as_audio_are_real_mp3_and_charged()
    {
        var userId = await GuestWithCreditsAsync(5);
        var tts = fx.Get<TtsApiClient>();
        var dir = Directory.CreateTempSubdirectory("renravel-tts-").FullName;

        await tts.SaveToFileAsync("Google", "Hello there", "en-US-JennyNeural", 100, Path.Combine(dir, "one.mp3"), "lesson-s", false);
        var items = new List<LessonItemDto> { new() { TargetChunks = "Good morning." }, new() { TargetChunks = "See you." } };
        await tts.SaveFileFromSsmlAsync("azure", "lesson-s", Path.Combine(dir, "lesson.mp3"), items, "en-US-JennyNeural", "ja-JP-NanamiNeural", 100, 1, 300, false, 0, false);

        foreach (var file in new[] { "one.mp3", "lesson.mp3" })
        {
            var bytes = await File.ReadAllBytesAsync(Path.Combine(dir, file));
            // An MP3 frame starts with the 11-bit sync pattern, which is 0xFF followed by a byte
            // whose top three bits are set; the length check rules out a near-empty file.
            Assert.True(bytes.Length > 2000 && bytes[0] == 0xFF && (bytes[1] & 0xE0) == 0xE0, $"{file} is no MP3");   // an MPEG frame
        }
        var (balance, usage) = await ServerSideAsync(userId);
        Assert.Equal([("Tts", "google"), ("Tts", "azure")], usage.OrderBy(x => x.CreatedAt).Select(x => (x.Feature, x.Provider)));
        // The smallest count belongs to the single-line request, since the lesson file speaks more
        // text.
        Assert.Equal(11, usage.Min(x => x.CharCount));   // "Hello there"
        Assert.Equal(5 - usage.Sum(x => x.CreditsDeducted), balance);
    }

    [Fact]
    public async Task An_overdrawn_balance_is_refused_by_the_app_and_by_the_server()
    {
        var userId = await GuestWithCreditsAsync(-1);
        var tts = fx.Get<TtsApiClient>();
        var file = Path.Combine(Path.GetTempPath(), $"renravel-{Guid.NewGuid():N}.mp3");

        // The app asks for the balance first and refuses itself.
        await Assert.ThrowsAsync<CreditNotEnoughException>(() => tts.SaveToFileAsync("Google", "Hello", "en-US-JennyNeural", 100, file, null, false));
        // With a balance it last saw as high it asks the server, which refuses.
        UserSession.Instance.Balance = 100;
        // xUnit's ThrowsAsync matches the exact type, so this passes only for a plain Exception,
        // not a CreditNotEnoughException.
        var refused = await Assert.ThrowsAsync<Exception>(() => tts.SaveToFileAsync("Google", "Hello", "en-US-JennyNeural", 100, file, null, false));

        Assert.Contains("沒有點數可以使用", refused.Message);
        // A refused request must not leave a partial file behind.
        Assert.False(File.Exists(file));
        // The server refusal leaves the balance at -1 and writes no usage row.
        Assert.Equal((-1m, 0), ((await ServerSideAsync(userId)).Balance, (await ServerSideAsync(userId)).Usage.Count));
    }

    [Fact]
    public async Task The_ai_routes_answer_the_schema_the_app_sends_from_its_text()
    {
        var userId = await GuestWithCreditsAsync(5);
        var runner = fx.Get<IAiResponsesRunnerFactory>().Create(channelOverride: "Cloud");
        var system = ChunkingPrompts.BuildSystemPrompt("English", "Japanese", LessonType.Dialogue);

        // Sends one request tuple made of schema, system prompt, user payload, model and sampling
        // options, and gets back one parsed result per tuple.
        var chunked = await runner.GenerateManyAsync<ChunkingResultV2>("ai", "en", "lesson-a",
            [(ChunkingSchemaV2.Schema, system, ChunkingPrompts.BuildUserPayload("Tom: Hello there, how are you?\nAnn: Fine."), "gpt-4o-mini", 0.1, 42, null)]);
        var level = await fx.Get<IAILanguageLevelResponsesService>().GetLanguageLevelAsync("lesson-a", "Hello there.", "en");

        var items = Assert.Single(chunked).Items;
        // Lines are numbered from 1 in input order, and each speaker is taken from the text before
        // the colon.
        Assert.Equal([(1, "Tom", "Hello there, how are you?"), (2, "Ann", "Fine.")], items.Select(i => (i.Number, i.Speaker, i.Target)));
        // Chunks are joined with "／", and each native chunk carries a bracketed language prefix.
        Assert.Equal(("Hello there,／how are you?", "[Japanese] Hello there,／[Japanese] how are you?"), (items[0].TargetChunks, items[0].NativeChunks));
        Assert.Equal("A1", level);
        var (balance, usage) = await ServerSideAsync(userId);
        // One Llm row comes from the chunking call and one from the level call.
        Assert.Equal([("Llm", "gpt-4o-mini"), ("Llm", "gpt-4o-mini")], usage.Select(x => (x.Feature, x.Model)));
        Assert.Equal(5 - usage.Sum(x => x.CreditsDeducted), balance);
    }
}
