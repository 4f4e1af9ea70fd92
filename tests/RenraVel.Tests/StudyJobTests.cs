/*
 * End-to-end tests for studying a lesson. Each test seeds a fresh account and a two-lesson
 * official course straight into the server database. It then drives the app through text commands
 * such as tap, type, toggle, pick and answer, which act on element numbers read from the rendered
 * page text. Results are checked three ways: on the page text, in the server's per-user usage
 * rows, and in the server or local database. Every test starts from OpenLessonAsync, which returns
 * only once the first lesson's lines and translations are on screen.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using RenraVel.Helpers;
using RenraVel.Models;
using Zalrator.Data;
using Zalrator.Domain.Entities;

namespace RenraVel.Tests;

/// <summary>Studying a lesson: its sentences, playback and voice settings, own edits, saving it as audio.</summary>
[Collection("app")]
public sealed class StudyJobTests(AppFixture fx)
{
    /// <summary>
    /// First and Second are "l1-" and "l2-" plus the tag, so First[3..] recovers the bare tag that
    /// the item uids are built from.
    /// </summary>
    private sealed record Course(string UserId, string First, string Second);

    /// <summary>
    /// A signed-in learner of English (translations in Traditional Chinese) with credits, and an
    /// official course of two lessons on the server; the first lesson is opened from the Official tab.
    /// </summary>
    private async Task<(Course Course, string Page)> OpenLessonAsync(decimal credits = 500)
    {
        var email = AppFixture.NewEmail();
        var user = await fx.AccountAsync(email, "secret12");
        // The first 8 hex digits of a new GUID make the uids and the course title unique, because
        // every test writes to the same server database.
        var tag = Guid.NewGuid().ToString("N")[..8];
        var course = new Course(user.Id, $"l1-{tag}", $"l2-{tag}");
        // The scope is disposed before the UI runs, so the seeding context is gone by the time the
        // app reads the data.
        using (var scope = fx.Server.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<RemoteDbContext>();
            // The translations below use TransLang "zh-TW" and SourceLang "en", matching these
            // target and native languages.
            db.UserLanguages.Add(new() { UserId = user.Id, Language = "en", IsTarget = true, UpdatedAt = DateTime.UtcNow });
            db.UserLanguages.Add(new() { UserId = user.Id, Language = "zh-TW", IsNative = true, UpdatedAt = DateTime.UtcNow });
            db.UserCredits.Add(new UserCredit { UserId = user.Id, CurrentCredits = credits });
            // This is the parent course row; its title is what OpenOfficialCourseAsync is given,
            // and the two lessons point at it through CourseUid.
            db.Lessons.Add(new Lesson { LessonUid = $"c-{tag}", LessonTitle = $"Daily English {tag}", LessonType = LessonType.Course, Visibility = VisibilityLevel.Public, Level = "A1", CreatedBy = "editor" });
            db.Lessons.Add(new Lesson { LessonUid = course.First, CourseUid = $"c-{tag}", LessonNo = 1, LessonTitle = "Morning talk", LessonType = LessonType.Dialogue, Visibility = VisibilityLevel.Public, Level = "A1", CreatedBy = "editor" });
            db.Lessons.Add(new Lesson { LessonUid = course.Second, CourseUid = $"c-{tag}", LessonNo = 2, LessonTitle = "Evening talk", LessonType = LessonType.Dialogue, Visibility = VisibilityLevel.Public, Level = "A1", CreatedBy = "editor" });
            (string Uid, string Lesson, int No, string Speaker, string Chunks, string Native, string NativeChunks)[] lines =
            [
                ($"{tag}-1", course.First, 1, "Tom", "Good morning,／how are you?", "早安，你好嗎？", "早安，／你好嗎？"),
                ($"{tag}-2", course.First, 2, "Ann", "I am fine,／thank you.", "我很好，謝謝。", "我很好，／謝謝。"),
                ($"{tag}-3", course.Second, 1, "Tom", "Good evening.", "晚安。", "晚安。"),
            ];
            // Chunks inside a line are split by the full-width "／"; each line gets two
            // translations, the plain one under field "Target" and the chunked one under
            // "TargetChunks".
            foreach (var l in lines)
            {
                // Only TargetChunks is stored on the item; the usage checks later expect it spoken
                // with the chunks joined by a space, e.g. "Good morning, how are you?" is 26
                // characters.
                db.LessonItems.Add(new LessonItem { LessonItemUid = l.Uid, LessonUid = l.Lesson, OrderNo = l.No, ItemType = LessonItemType.Sentence, Speaker = l.Speaker, TargetChunks = l.Chunks, CreatedBy = "editor" });
                foreach (var (field, text) in new[] { ("Target", l.Native), ("TargetChunks", l.NativeChunks) })
                    db.Translations.Add(new Translation { LessonUid = l.Lesson, SourceTable = "LessonItem", SourceField = field, SourceUid = l.Uid, SourceLang = "en", TransLang = "zh-TW", TranslationText = text, CreatedBy = "editor" });
            }
            await db.SaveChangesAsync();
        }
        await fx.OpenOfficialCourseAsync(user.Id, email, $"Daily English {tag}");
        var page = fx.WaitFor(p => p.Contains("Morning talk"), TimeSpan.FromSeconds(20));
        fx.Host.Run($"tap {AppFixture.TapOf(page, "Morning talk")}");
        // The wait needs the second line's translation to be shown and the "背景下載" text to be gone
        // before the test goes on.
        page = fx.WaitFor(p => p.Contains("(LessonItemPage)") && p.Contains("我很好，謝謝。") && !p.Contains("背景下載"), TimeSpan.FromSeconds(30));
        return (course, page);
    }

    [Fact]
    public async Task A_lesson_shows_its_lines_plays_them_moves_on_and_keeps_my_own_edit_on_the_server()
    {
        var (course, page) = await OpenLessonAsync();
        Assert.Contains("Good morning,", page);
        Assert.Contains("早安，你好嗎？", page);   // the lesson's own translation, pulled with it

        // One line, then the whole lesson, through the server's speech (charged).
        fx.Host.Run($"tap {AppFixture.Button(page, "🔊")}");
        // The page is taken as done speaking once no element is marked "(disabled)".
        fx.WaitFor(p => !p.Contains("(disabled)"), TimeSpan.FromSeconds(20));
        // While playing, the ▶️ button becomes ⏹️; it coming back marks the end of play-all.
        page = fx.Host.Run($"tap {AppFixture.Button(page, "▶️")}");
        Assert.Contains("button \"⏹️\"", page);
        fx.WaitFor(p => p.Contains("button \"▶️\""), TimeSpan.FromSeconds(30));
        // Play-all speaks each translation too (母語 on); the first line's audio is kept from before.
        Assert.Equal(new[] { "Good morning, how are you?", "早安，你好嗎？", "I am fine, thank you.", "我很好，謝謝。" }.Select(t => t.Length),
            (await fx.UsageAsync(course.UserId)).Where(x => x.Feature == "Tts").Select(x => x.CharCount));

        // My own chunks of the second line, saved meanwhile on my other device.
        await fx.ServerAsync(server =>
        {
            // course.First[3..] + "-2" gives the uid of the first lesson's second line, e.g.
            // "l1-ab12cd34" becomes "ab12cd34-2".
            server.UserNativeChunksOverrides.Add(new() { UserId = course.UserId, LessonUid = course.First, LessonItemUid = course.First[3..] + "-2", TransLang = "zh-TW", NativeChunks = "我很好，／多謝。" });
            return server.SaveChangesAsync();
        });

        // ⬆ on the first lesson stays; ⬇ opens the next, ⬆ comes back.
        page = fx.Host.Run("show");
        // The toolbar numbers come from the page captured earlier and are reused after navigation,
        // so they must stay the same across lessons.
        fx.Host.Run($"tap {AppFixture.NumberNear(page, "toolbar \"⬆\"", "toolbar")}");
        Assert.Contains("Morning talk (LessonItemPage)", fx.Host.Run("show"));
        fx.Host.Run($"tap {AppFixture.NumberNear(page, "toolbar \"⬇\"", "toolbar")}");
        fx.WaitFor(p => p.Contains("Evening talk (LessonItemPage)") && p.Contains("晚安。"), TimeSpan.FromSeconds(20));
        fx.Host.Run($"tap {AppFixture.NumberNear(page, "toolbar \"⬆\"", "toolbar")}");
        page = fx.WaitFor(p => p.Contains("Morning talk (LessonItemPage)") && p.Contains("我很好，謝謝。"), TimeSpan.FromSeconds(20));

        // ✎ shows the other device's chunks, pulled when the lesson opened again.
        page = fx.WaitFor(p => p.Contains("我很好，／多謝。"), TimeSpan.FromSeconds(20), $"toggle {AppFixture.NumberNear(page, "✎", "switch")}");

        // My own chunks and translation of the first line: saved as my overrides, on the server too.
        var entries = page.Split('\n').Where(l => l.Contains("] entry")).Select(l => l.Trim()[1..l.Trim().IndexOf(']')]).ToList();
        // entries holds the bracketed numbers of every entry on the page; [1] and [2] are typed
        // into as the first line's chunk box and translation box.
        fx.Host.Run($"type {entries[1]} Good morning,／how are you doing?");
        page = fx.Host.Run($"type {entries[2]} 早安，最近好嗎？");
        page = fx.Host.Run($"tap {AppFixture.Button(page, "💾", 1)}");   // the line's save (the first 💾 saves the lesson's audio)
        // Turning ✎ off again brings back the reading view, where the saved edits must now show.
        fx.Host.Run($"toggle {AppFixture.NumberNear(page, "✎", "switch")}");
        page = fx.WaitFor(p => p.Contains("how are you doing?") && p.Contains("早安，最近好嗎？"), TimeSpan.FromSeconds(20));

        using var scope = fx.Server.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<RemoteDbContext>();
        // The overrides reach the server asynchronously, so the table is polled every 200 ms for
        // up to 20 s; only the native override is polled, and the target-chunks row is expected to
        // be there by then.
        var end = DateTime.UtcNow.AddSeconds(20);
        while (!await db.UserNativeOverrides.AnyAsync(x => x.UserId == course.UserId) && DateTime.UtcNow < end) await Task.Delay(200);
        // SingleAsync also fails if more than one override row was written for this user.
        Assert.Equal("Good morning,／how are you doing?", (await db.UserTargetChunksOverrides.SingleAsync(x => x.UserId == course.UserId)).TargetChunks);
        Assert.Equal("早安，最近好嗎？", (await db.UserNativeOverrides.SingleAsync(x => x.UserId == course.UserId)).Native);
        Assert.Equal("Good morning,／how are you?", (await db.LessonItems.FindAsync(course.First[3..] + "-1")).TargetChunks);   // the lesson's own line is untouched
        using var app = fx.Services.CreateScope();
        // The same override is read back through the app's own API client, not only from the
        // database.
        var mine = await app.ServiceProvider.GetRequiredService<RenraVel.Services.Remote.IUserItemOverridesApiClient>().GetChangedListAsync(null, course.First);
        Assert.Contains(mine, o => o.Text == "早安，最近好嗎？");
    }

    [Fact]
    public async Task The_voice_settings_change_how_a_line_is_spoken_and_are_kept()
    {
        var (course, page) = await OpenLessonAsync();
        // The third WaitFor argument is the command that opens the settings popup from the ⚙️
        // toolbar item.
        var popup = fx.WaitFor(p => p.Contains("(PopupPage)"), TimeSpan.FromSeconds(10), $"tap {AppFixture.NumberNear(page, "toolbar \"⚙️\"", "toolbar")}");
        fx.Host.Run($"pick {AppFixture.NumberNear(popup, "速度:", "picker")} 較快");
        fx.Host.Run($"toggle {AppFixture.NumberNear(popup, "詞組", "switch")}");
        fx.Host.Run("back");

        // By chunk: each chunk of the line is spoken on its own, faster.
        page = fx.Host.Run("show");
        fx.Host.Run($"tap {AppFixture.Button(page, "🔊")}");
        fx.WaitFor(p => !p.Contains("(disabled)"), TimeSpan.FromSeconds(20));
        // Two usage rows, one per chunk: "Good morning," is 13 characters and "how are you?" is
        // 12; with a single line, no translation is spoken.
        Assert.Equal(new[] { "Good morning,".Length, "how are you?".Length }, (await fx.UsageAsync(course.UserId)).Select(x => x.CharCount));
        // Choosing 較快 is expected to store Speed as 150, and the 詞組 switch sets ByChunk.
        Assert.Equal((150, true), (AppSettings.Speed, AppSettings.ByChunk));
        popup = fx.WaitFor(p => p.Contains("(PopupPage)"), TimeSpan.FromSeconds(10), $"tap {AppFixture.NumberNear(page, "toolbar \"⚙️\"", "toolbar")}");
        fx.Host.Run("back");
        // The check reads the popup text captured when it was reopened, so it shows the kept
        // setting, not a fresh default.
        Assert.Contains("picker \"\": 較快", popup);
    }

    [Fact]
    public async Task The_lesson_is_spoken_by_the_server_into_one_mp3_that_lands_in_the_audio_library()
    {
        var (course, page) = await OpenLessonAsync();
        // With no index given, this taps the first 💾, which saves the whole lesson as audio.
        fx.Host.Run($"tap {AppFixture.Button(page, "💾")}");
        fx.WaitFor(p => p.Contains("請於系統通知完成後才可關閉頁面"), TimeSpan.FromSeconds(10));
        var save = fx.WaitFor(p => p.Contains("(SaveAudioPage)"), TimeSpan.FromSeconds(10), "answer OK");

        // No name yet: refused.
        fx.Host.Run($"tap {AppFixture.Button(save, "儲存")}");
        // Saving with an empty name is refused with a dialog, which is then dismissed.
        fx.WaitFor(p => p.Contains("請先輸入名稱"), TimeSpan.FromSeconds(10));
        fx.Host.Run("answer OK");
        fx.Host.Run($"type {AppFixture.NumberNear(save, "輸入播放清單名稱", "entry")} Lessons");
        // A new playlist "Lessons" is added and then picked as item 1 of the playlist list; the
        // entry with the "Lesson1" text takes the file's name.
        save = fx.Host.Run($"tap {AppFixture.Button(save, "新增")}");
        fx.Host.Run($"item {AppFixture.NumberNear(save, "選擇播放清單", "list")} 1");
        fx.Host.Run($"type {AppFixture.NumberNear(save, "\"Lesson1\"", "entry")} Morning");
        fx.Host.Run($"tap {AppFixture.Button(save, "儲存")}");
        fx.WaitFor(p => p.Contains("存檔完成"), TimeSpan.FromSeconds(30));
        fx.Host.Run("answer OK");

        using var scope = fx.Services.CreateScope();
        var item = await scope.ServiceProvider.GetRequiredService<LocalDbContext>().AudioFiles.SingleAsync(x => x.Name == "Morning");
        var bytes = await File.ReadAllBytesAsync(Path.Combine(fx.DataDir, "appdata", "AudioFiles", item.FilePath));
        // An MP3 frame begins with a sync word of 11 set bits: 0xFF, then the top three bits of
        // the next byte. The size floor rules out a near-empty file.
        Assert.True(bytes.Length > 2000 && bytes[0] == 0xFF && (bytes[1] & 0xE0) == 0xE0, "no MP3");
        // Exactly one usage row means the whole lesson went out as a single server speech call,
        // with provider "azure".
        Assert.Equal(("Tts", "azure"), (await fx.UsageAsync(course.UserId)).Select(x => (x.Feature, x.Provider)).Single());
    }

    [Fact]
    public async Task With_an_overdrawn_balance_a_line_is_not_spoken_and_the_app_says_so_and_opens_the_library()
    {
        // A balance of -1 puts the account below zero before anything is played.
        var (course, page) = await OpenLessonAsync(credits: -1);
        // The speak box, with words no earlier play has kept.
        page = fx.Host.Run($"tap {AppFixture.NumberNear(page, "toolbar \"🔊\"", "toolbar")}");
        var box = page.Split('\n').First(l => l.Contains("] entry")).Trim();
        // Adding the lesson uid makes the text unique, so no audio kept from an earlier play can
        // stand in for a server call.
        fx.Host.Run($"type {box[1..box.IndexOf(']')]} Nice to meet you {course.First}");
        fx.Host.Run($"tap {AppFixture.Button(page, "🔊")}");

        page = fx.WaitFor(p => p.Contains("點數不足"), TimeSpan.FromSeconds(20));
        Assert.Contains("沒有點數可以使用", page);
        fx.Host.Run("answer Ok");
        // After the dialog is dismissed, the app is expected to move to the "//mylibrary" route.
        fx.WaitFor(p => p.Contains(" //mylibrary"), TimeSpan.FromSeconds(20));
        // No usage row may be recorded, since nothing was spoken.
        Assert.Empty(await fx.UsageAsync(course.UserId));
    }
}
