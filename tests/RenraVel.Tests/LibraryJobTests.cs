/*
 * Covers the audio library, the grammar browser, several pages reached by route, and the catalog
 * check table, each driven through the fixture's host with results read from services, view
 * models, files and the local database. The audio test fetches two files from the test server,
 * plays, renames, downloads and deletes them, finding rows and buttons in the host's page text
 * through RowButton. The grammar test makes and saves grammar groups through the app's AI and
 * grammar services, then opens the browser with their ids as a URL-encoded JSON array. The
 * check-table test seeds an ownership and catalog entries through the sync service and reads back
 * what the page saved.
 */
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using RenraVel.Helpers;
using RenraVel.Models;
using RenraVel.Services;
using Zalrator.Data;
using Zalrator.Domain.Entities;

namespace RenraVel.Tests;

/// <summary>The audio library, the grammar browser and the remaining pages.</summary>
[Collection("app")]
public sealed class LibraryJobTests(AppFixture fx)
{
    [Fact]
    public async Task The_audio_library_fetches_files_by_url_plays_renames_saves_to_downloads_and_deletes()
    {
        await fx.SignInAsync();
        // Six hex characters tag this run's file names, so the database query at the end finds
        // only these files.
        var tag = Guid.NewGuid().ToString("N")[..6];
        var (first, second) = ($"good-morning-and-welcome-to-the-news-{tag}", $"good-night-{tag}");

        var page = fx.WaitFor(p => p.Contains("(AudioManagerPage)") && p.Contains("Default Playlist"), TimeSpan.FromSeconds(20), "go AudioManagerPage");
        // The toolbar button opens the panel holding the URL fetch button.
        page = fx.Host.Run($"tap {AppFixture.NumberNear(page, "⚙️", "toolbar")}");
        // No playlist picked yet: the fetch is refused.
        page = fx.Host.Run($"tap {AppFixture.NumberNear(page, "從網址下載", "button")}");
        Assert.Contains("請先選擇播放清單", page);
        fx.Host.Run("answer OK");
        // Picks the first item of list 1, which this test relies on being the playlist.
        fx.Host.Run("item 1 1");
        foreach (var name in new[] { first, second })
        {
            fx.Host.Run($"tap {AppFixture.NumberNear(fx.Host.Run("show"), "從網址下載", "button")}");
            // Each fetch asks for a URL, answered with a file path on the test server.
            fx.Host.Run($"answer {fx.ServerUrl}/audio/{name}.mp3");
        }
        // Closing the panel returns to the library, which lists the fetched files.
        page = fx.Host.Run($"tap {AppFixture.NumberNear(fx.Host.Run("show"), "關閉", "button")}");
        Assert.Contains(second, page);

        var audio = fx.Get<IAudioService>();
        var lines = page.Split('\n');
        // Takes the last list header above the first clip's row, so clips holds a line like "[7]
        // list ..." and the slice below yields "7".
        var clips = lines.Take(Array.FindIndex(lines, l => l.Trim() == first)).Last(l => l.Contains("] list"));
        fx.Host.Run($"item {clips.Trim()[1..clips.Trim().IndexOf(']')]} 1");
        // Play, pause and next are checked through the audio service's IsPlaying; the final tap
        // toggles playback off again.
        fx.Host.Run($"tap {AppFixture.NumberNear(page, "⏯️", "button")}");
        Assert.True(audio.IsPlaying);
        fx.Host.Run($"tap {AppFixture.NumberNear(page, "⏯️", "button")}");
        Assert.False(audio.IsPlaying);
        fx.Host.Run($"tap {AppFixture.NumberNear(page, "⏭️", "button")}");
        Assert.True(audio.IsPlaying);
        fx.Host.Run($"tap {AppFixture.NumberNear(page, "⏯️", "button")}");

        // Renames the second file through its row's edit button; the answer is the new name.
        fx.Host.Run($"tap {RowButton(page, second, "✏️")}");
        page = fx.Host.Run($"answer renamed-{tag}");
        page = fx.Host.Run($"tap {RowButton(page, first, "⬇️")}");
        // The message line holds the saved path after its label, which is four characters long, so
        // the slice skips the label and the " [OK]" button text is removed.
        var saved = page.Split('\n').Single(l => l.Contains("已下載："))[(page.Split('\n').Single(l => l.Contains("已下載：")).IndexOf("已下載：") + 4)..].Replace(" [OK]", "").Trim();
        fx.Host.Run("answer OK");
        fx.Host.Run($"tap {RowButton(page, first, "🗑")}");
        page = fx.Host.Run("answer 刪除");

        Assert.DoesNotContain(first, page);
        Assert.Contains($"renamed-{tag}", page);
        // The downloaded copy keeps the original name and is deleted so the file does not stay
        // behind after the test.
        Assert.True(File.Exists(saved) && saved.EndsWith($"{first}.mp3"));
        File.Delete(saved);
        using var scope = fx.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<LocalDbContext>();
        var stored = await db.AudioFiles.Where(a => a.Name.Contains(tag)).ToListAsync();
        Assert.Equal($"renamed-{tag}", Assert.Single(stored).Name);
        // Only the renamed file remains, and its stored file under appdata/AudioFiles is over 1000
        // bytes, so real content was downloaded.
        Assert.True(new FileInfo(Path.Combine(fx.DataDir, "appdata", "AudioFiles", stored[0].FilePath)).Length > 1000);
    }

    [Fact]
    public async Task The_grammar_browser_shows_the_groups_the_ai_made_and_switches_to_the_note_tab()
    {
        var user = await fx.SignInAsync();
        using (var server = fx.Server.Services.CreateScope())
        {
            var remote = server.ServiceProvider.GetRequiredService<RemoteDbContext>();
            // The user gets 5 credits on the server before the AI call.
            remote.UserCredits.Add(new UserCredit { UserId = user.Id, CurrentCredits = 5 });
            await remote.SaveChangesAsync();
        }
        (AppSettings.LangTarget, AppSettings.LangNative) = ("en", "zh-TW");
        var lessonUid = Guid.NewGuid().ToString();
        var sentences = new[] { "I have been reading since noon.", "She will go home, then she will sleep." }
            .Select(t => new LessonItem { LessonItemUid = Guid.NewGuid().ToString(), LessonUid = lessonUid, ItemType = LessonItemType.Sentence, TargetChunks = t })
            .ToList();
        List<string> ids;
        using (var scope = fx.Services.CreateScope())
        {
            var result = await scope.ServiceProvider.GetRequiredService<IAIGrammarResponsesService>().ExtractGrammarGroupsAsync(lessonUid, sentences, "en", "zh-TW");
            var grammar = scope.ServiceProvider.GetRequiredService<IGrammarService>();
            // The result is saved as a new version with its model name and as an artifact, and the
            // group ids are then read back for the lesson.
            await grammar.SaveNewVersionAsync(lessonUid, "en", "zh-TW", "gpt-4o-mini", result);
            await scope.ServiceProvider.GetRequiredService<IAIGrammarArtifactService>().SaveGrammarArtifactAsync(lessonUid, result, lang: "zh-TW");
            ids = await grammar.GetGroupIdsByLessonsAsync([lessonUid]);
        }
        // The view model is read directly, because the host's page text gives only the HTML's
        // length, not its content.
        var vm = fx.Get<RenraVel.ViewModels.GrammarViewModel>();

        // No group asked for: the page says so.
        fx.WaitFor(p => p.Contains("(GrammarPage)") && vm.GrammarHtml.Contains("沒有指定"), TimeSpan.FromSeconds(20), "go GrammarPage?ids=%5B%5D");
        Assert.Contains("沒有指定任何文法分組", vm.GrammarHtml);
        fx.Host.Run("back");

        // The real ids go into the route as a JSON array escaped for a URL.
        var page = fx.WaitFor(p => p.Contains("(GrammarPage)") && vm.GrammarHtml.Contains("句子"), TimeSpan.FromSeconds(20),
            $"go GrammarPage?ids={Uri.EscapeDataString(JsonSerializer.Serialize(ids))}");
        Assert.Contains("chars of html", page);
        Assert.Contains("I have been reading since noon.", vm.GrammarHtml);
        page = fx.Host.Run($"tap {AppFixture.NumberNear(page, "button \"Note\"", "button")}");
        fx.Host.Run("back");

        // After switching to the Note tab the page no longer reports the HTML's length.
        Assert.DoesNotContain("chars of html", page);
        Assert.NotEmpty(ids);
    }

    [Fact]
    public async Task The_remaining_pages_open_by_their_routes_and_do_what_their_code_does()
    {
        await fx.SignInAsync();
        // A history row with a 4321 ms duration, which the history page is expected to show.
        await fx.Get<IFlashcardHistoryService>().RecordAsync(new() { UserId = UserSession.Instance.UserId, SourceTable = "learning_item", SourceRootId = "b", SourceId = "i", Grade = FsrsGrade.Good, DurationMs = 4321 });

        var page = fx.WaitFor(p => p.Contains("(HistoryPage)") && p.Contains("4321 ms"), TimeSpan.FromSeconds(20), "go HistoryPage");
        fx.Host.Run("back");
        page = fx.WaitFor(p => p.Contains("(MainPage)"), TimeSpan.FromSeconds(20), "go MainPage");
        Assert.Contains("產生卡片", page);
        fx.Host.Run("back");
        fx.WaitFor(p => p.Contains("(ExamReviewPage)"), TimeSpan.FromSeconds(20), "go ExamReviewPage");
        fx.Host.Run("back");

        var lesson = new Lesson { LessonTitle = "An official lesson", Visibility = VisibilityLevel.Public };
        using (var scope = fx.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<LocalDbContext>();
            db.Lessons.Add(lesson);
            await db.SaveChangesAsync();
        }
        // LessonUid is read after the save, since the lesson is built without one.
        var lessonUid = lesson.LessonUid;
        await fx.Get<RenraVel.ViewModels.OfficialLessonListViewModel>().ImportLessonCommand.ExecuteAsync(lessonUid);
        // Navigation runs on the UI thread through the host's Invoke.
        fx.Host.Ui.Invoke(async () => { await fx.Get<INavigationService>().GoToLessonPageAsync(lessonUid); return true; });
        Assert.Contains(") //mylibrary", fx.Host.Run("show"));   // the library, or the language setup it sends a new user to
        using var check = fx.Services.CreateScope();
        // The import command is expected to leave a local link between the user and the lesson.
        Assert.True(await check.ServiceProvider.GetRequiredService<LocalDbContext>().UserLessonLinks.AnyAsync(l => l.LessonUid == lessonUid && l.UserId == UserSession.Instance.UserId));
    }

    [Fact]
    public async Task The_check_table_shows_an_entrys_choices_and_saves_the_coin_and_a_clamped_rate()
    {
        var store = fx.Get<RenraVel.Services.Sync.ICatalogSyncService>();
        // Ownership stored with 4 price points and a rate of 3; both catalog entries point to it.
        var ownership = new RenraVel.Data.Ownership { EntryPricePoints = 4, Rate = 3 };
        // The entry with two part-of-speech values offers noun and verb as choices; the second
        // entry offers none.
        var item = new RenraVel.Data.CatalogItem { OwnershipId = ownership.Id, PosFilterValues = ["noun", "verb"] };
        var empty = new RenraVel.Data.CatalogItem { OwnershipId = ownership.Id };
        await store.UpsertOwnershipAsync(ownership);
        await store.SaveAndSyncCatalogItemAsync(item);
        await store.SaveAndSyncCatalogItemAsync(empty);

        // An entry with nothing to choose: the page refuses to save.
        var page = fx.WaitFor(p => p.Contains("(CheckItemTablePage)") && p.Contains("\"Rate 1–5\": 3"), TimeSpan.FromSeconds(20), $"go CheckItemTablePage?catalogId={empty.Id}");
        page = fx.Host.Run($"tap {AppFixture.NumberNear(page, "\"Save\"", "button")}");
        Assert.Contains("At least one option needs to be selected", page);
        fx.Host.Run("answer OK");
        fx.Host.Run("back");

        // Stored 4 price points show as the fourth coin; the second coin and a rate of 7 are saved as 2 and 5.
        page = fx.WaitFor(p => p.Contains("verb") && p.Contains("\"Rate 1–5\": 3"), TimeSpan.FromSeconds(20), $"go CheckItemTablePage?catalogId={item.Id}");
        Assert.Contains("\"Coin\": 4", page);
        // Picks the second coin and types a rate of 7, outside the 1–5 range.
        fx.Host.Run($"pick {AppFixture.NumberNear(page, "\"Coin\"", "picker")} 2");
        fx.Host.Run($"type {AppFixture.NumberNear(page, "\"Rate 1–5\"", "entry")} 7");
        page = fx.Host.Run($"tap {AppFixture.NumberNear(page, "\"Save\"", "button")}");
        Assert.Contains("Selected successfully", page);
        fx.Host.Run("answer Ok");

        var saved = (await store.GetOwnershipWithIndexAsync(ownership.Id)).Ownership;
        // The chosen values are stored joined by ';', the coin picked as 2 becomes ChoiceCoinBias
        // 2, and the rate 7 is clamped to 5.
        Assert.Equal(("noun;verb", 2, 5), (saved.Choice, saved.ChoiceCoinBias, saved.Rate));
    }

    /// <summary>The number of the row's button <paramref name="text"/>, in the row named <paramref name="row"/>.</summary>
    private static string RowButton(string page, string row, string text)
    {
        var lines = page.Split('\n');
        // Searches from the row's own line for the first button whose label starts with text, so a
        // same-labelled button in an earlier row is not matched.
        var line = lines.Skip(Array.FindIndex(lines, l => l.Trim() == row)).First(l => l.Contains($"] button \"{text}"));
        // The button number sits between the line's first character and its ']'; "[12] button"
        // gives "12".
        return line.Trim()[1..line.Trim().IndexOf(']')];
    }
}
