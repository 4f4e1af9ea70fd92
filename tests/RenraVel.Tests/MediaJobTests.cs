/*
 * Exercises lessons with media (a video shown in two panes, letter pronunciation, sentence
 * recording and assessment) by seeding each test's account and course on the server. The tests
 * then drive the pages with host commands aimed at native controls and at the text of web views.
 * OpenCourseAsync creates a fresh account with English as target and Traditional Chinese as
 * native, starting credits, and a public course holding one lesson. It then opens the course's
 * lesson list from the Official tab. The effects of a tap, such as a word's grade, a saved sense
 * or speech usage, are checked by polling server tables with a deadline. Tests that turn the
 * two-pane setting on turn it off again at the end, because the fixture and its settings are
 * shared with the other tests in the collection.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using RenraVel.Helpers;
using RenraVel.Models;
using Zalrator.Data;
using Zalrator.Domain.Entities;

namespace RenraVel.Tests;

/// <summary>Lessons with media: the two-pane host with its video, reading, pronunciation lessons, recording and assessment.</summary>
[Collection("app")]
public sealed class MediaJobTests(AppFixture fx)
{
    /// <summary>
    /// A signed-in learner of English (native Traditional Chinese) with credits, and an official
    /// course whose lesson <paramref name="title"/> has <paramref name="type"/>, the video
    /// <paramref name="videoId"/> and the <paramref name="lines"/> (target chunks and timelines);
    /// the course's lesson list is opened from the Official tab.
    /// </summary>
    private async Task<(string UserId, string LessonUid, string Page)> OpenCourseAsync(string title, LessonType type, string videoId,
        params (string Chunks, string Timeline, PronunciationType Pron)[] lines)
    {
        // A new email per call gives each test its own account, so the Single checks on server
        // rows see only that test's data.
        var email = AppFixture.NewEmail();
        var user = await fx.AccountAsync(email, "secret12");
        // Eight hex characters of a Guid make the course uid, lesson uid and course title unique,
        // so the course can be picked by title on the Official tab.
        var tag = Guid.NewGuid().ToString("N")[..8];
        var lessonUid = $"m-{tag}";
        using (var scope = fx.Server.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<RemoteDbContext>();
            db.UserLanguages.Add(new() { UserId = user.Id, Language = "en", IsTarget = true, UpdatedAt = DateTime.UtcNow });
            db.UserLanguages.Add(new() { UserId = user.Id, Language = "zh-TW", IsNative = true, UpdatedAt = DateTime.UtcNow });
            // The new user starts with 500 credits.
            db.UserCredits.Add(new UserCredit { UserId = user.Id, CurrentCredits = 500 });
            // The course is a public lesson of type Course; the lesson below joins it through
            // CourseUid with LessonNo 1.
            db.Lessons.Add(new Lesson { LessonUid = $"c-{tag}", LessonTitle = $"Media {tag}", LessonType = LessonType.Course, Visibility = VisibilityLevel.Public, Level = "A1", CreatedBy = "editor" });
            db.Lessons.Add(new Lesson { LessonUid = lessonUid, CourseUid = $"c-{tag}", LessonNo = 1, LessonTitle = title, LessonType = type, VideoId = videoId, Visibility = VisibilityLevel.Public, Level = "A1", CreatedBy = "editor" });
            // Items get uids ending in -1, -2 and so on, and OrderNo starting from 1, in the order
            // of lines.
            for (int i = 0; i < lines.Length; i++)
                db.LessonItems.Add(new LessonItem { LessonItemUid = $"{tag}-{i + 1}", LessonUid = lessonUid, OrderNo = i + 1, ItemType = LessonItemType.Sentence,
                    TargetChunks = lines[i].Chunks, Timeline = lines[i].Timeline, PronunciationType = lines[i].Pron, CreatedBy = "editor" });
            await db.SaveChangesAsync();
        }
        await fx.OpenOfficialCourseAsync(user.Id, email, $"Media {tag}");
        // The lesson list's text is returned so that callers can find the lesson's tap target.
        var page = fx.WaitFor(p => p.Contains(title), TimeSpan.FromSeconds(20));
        return (user.Id, lessonUid, page);
    }

    /// <summary>
    /// Returns the control number of the first web view whose line shows the given text; for a line
    /// such as "[12] web ... chars of html" it gives "12". First throws when no such line exists.
    /// </summary>
    private static string WebOf(string page, string shown)
    {
        var line = page.Split('\n').First(l => l.Contains("] web") && l.Contains(shown)).Trim();
        // The line is expected to start with "[", so the number runs from the second character up
        // to the first "]".
        return line[1..line.IndexOf(']')];
    }

    /// <summary>Video lessons open in two panes or not: the switch on the settings page.</summary>
    private void TwoPanes(bool on)
    {
        var settings = fx.WaitFor(p => p.Contains("(SettingPage)"), TimeSpan.FromSeconds(20), "go SettingPage");
        // Toggle flips the switch, so it is sent only when the setting differs from the one
        // wanted.
        if (AppSettings.TwoPanesMode != on)
            fx.Host.Run($"toggle {AppFixture.NumberNear(settings, "影片課程採用雙窗格模式", "switch")}");
        // Returns to the Official tab, where OpenCourseAsync expects to start.
        fx.Host.Run("go ///official");
    }

    [Fact]
    public async Task A_video_lesson_in_two_panes_reads_looks_up_grades_and_keeps_a_word_sense()
    {
        // The two-pane setting, on the settings page.
        TwoPanes(true);
        using (var scope = fx.Server.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<RemoteDbContext>();
            // The lexeme and its word are added only when missing, since the server data can
            // outlast one test.
            if (!await db.WordLexemes.AnyAsync(l => l.LangTarget == "en" && l.Lemma == "morning"))
            {
                db.WordLexemes.Add(new WordLexeme { LexemeId = "lx-morning", LangTarget = "en", Lemma = "morning" });
                db.Words.Add(new Word { WordId = "w-morning", LexemeId = "lx-morning", LangTarget = "en", LangNative = "zh-TW", Lemma = "morning", Level = "A1",
                    PartOfSpeech = "noun", NativeMeaning = "早晨", Definition = "the early part of the day" });
                await db.SaveChangesAsync();
            }
        }
        // The ／ in the chunks marks a break that the pages show as a space, as the expected texts
        // below show.
        var (userId, lessonUid, page) = await OpenCourseAsync("Video talk", LessonType.Video, "vid12345",
            ("Good morning,／dear reader.", "1-->3", PronunciationType.None),
            ("I am fine,／thank you.", "3-->5", PronunciationType.None));
        fx.Host.Run($"tap {AppFixture.TapOf(page, "Video talk")}");
        // The host page counts as loaded once the second line shows with its zh-TW translation.
        page = fx.WaitFor(p => p.Contains("(TabletHostPage)") && p.Contains("[zh-TW] I am fine, thank you."), TimeSpan.FromSeconds(30));

        // 📝 → 📖: the reading pane; a word tapped is spoken and looked up, graded Good, its sense kept.
        fx.Host.Run($"tap {AppFixture.NumberNear(page, "toolbar \"📝\"", "toolbar")}");
        // The reading pane's html joins the sentences, each followed by its 📢 speak mark.
        page = fx.WaitFor(p => p.Contains("chars of html: Good morning, dear reader.📢I am fine, thank you.📢"), TimeSpan.FromSeconds(20));
        var web = WebOf(page, "chars of html");
        // Tapping the word in the web view speaks it and looks it up; the lookup shows the seeded
        // meaning and definition.
        fx.Host.Run($"tap {web} morning");
        // The translation is drawn after the entry, so both are waited for.
        page = fx.WaitFor(p => p.Contains("noun 早晨 — the early part of the day ＋") && p.Contains("morning [zh-TW] morning"), TimeSpan.FromSeconds(20));
        // Tapping 3 grades the word, which the check below expects to be Good; ＋ then keeps the
        // shown sense.
        fx.Host.Run($"tap {web} 3");
        fx.Host.Run($"tap {web} ＋");
        using var server = fx.Server.Services.CreateScope();
        var db2 = server.ServiceProvider.GetRequiredService<RemoteDbContext>();
        // Polls for up to 20 seconds until the saved sense reaches the server; the grade is read
        // only after that.
        var end = DateTime.UtcNow.AddSeconds(20);
        while (!await db2.SavedSenses.AnyAsync(x => x.UserId == userId) && DateTime.UtcNow < end) await Task.Delay(200);
        Assert.Equal(FsrsGrade.Good, (await db2.LexemeGrades.SingleAsync(x => x.UserId == userId)).Grade);
        var sense = await db2.SavedSenses.SingleAsync(x => x.UserId == userId);
        // The sense is keyed by language and lemma, carries the seeded meaning, and records the
        // lesson it came from.
        Assert.Equal(("en:morning", "早晨", lessonUid), (sense.LexemeKey, sense.Meaning, sense.LessonUid));

        // 🔊 with nothing selected speaks the first sentence.
        page = fx.Host.Run("show");
        fx.Host.Run($"tap {AppFixture.Button(page, "🔊")}");
        end = DateTime.UtcNow.AddSeconds(20);
        while (!(await fx.UsageAsync(userId)).Any(x => x.CharCount == "Good morning, dear reader.".Length) && DateTime.UtcNow < end) await Task.Delay(200);
        Assert.Contains(await fx.UsageAsync(userId), x => x.Feature == "Tts" && x.CharCount == "Good morning, dear reader.".Length);
        TwoPanes(false);
    }

    [Fact]
    public async Task A_pronunciation_lesson_plays_a_letter_an_example_and_all_letters()
    {
        // Each chunk is split on # into the letter, its sound and its examples, which are
        // separated by commas.
        var (userId, _, page) = await OpenCourseAsync("Letters A B", LessonType.Letter, "",
            ("A#/eɪ/#apple,ant-eater", "", PronunciationType.Letter),
            ("B#/biː/#ball", "", PronunciationType.Letter));
        fx.Host.Run($"tap {AppFixture.TapOf(page, "Letters A B")}");
        page = fx.WaitFor(p => p.Contains("Letters A B (LessonItemPronPage)") && p.Contains("/eɪ/") && p.Contains("ant-eater"), TimeSpan.FromSeconds(20));
        Assert.Matches(@"1\.\s+A\s+2\.\s+B\s", page);   // the list of letters

        // The letter, then an example; an example with a hyphen is not spoken.
        fx.Host.Run($"tap {AppFixture.Button(page, "🔊")}");
        fx.Host.Run($"tap {AppFixture.Button(page, "🔊", 1)}");
        fx.Host.Run($"tap {AppFixture.Button(page, "🔊", 2)}");
        // Waits until two usage rows exist, for the letter A and for apple; ant-eater adds none.
        var end = DateTime.UtcNow.AddSeconds(20);
        while ((await fx.UsageAsync(userId)).Count < 2 && DateTime.UtcNow < end) await Task.Delay(200);

        // ▶️ plays every letter (A's audio is kept from before), then stops.
        page = fx.Host.Run($"tap {AppFixture.Button(page, "▶️")}");
        Assert.Contains("button \"⏸️\"", page);
        page = fx.WaitFor(p => p.Contains("button \"▶️\""), TimeSpan.FromSeconds(30));
        Assert.Contains("/biː/", page);
        // Exactly three speech rows, of lengths 1, 5 and 1, prove A wasn't spoken again and B was.
        Assert.Equal(new[] { "A".Length, "apple".Length, "B".Length }, (await fx.UsageAsync(userId)).Where(x => x.Feature == "Tts").Select(x => x.CharCount));
    }

    [Fact]
    public async Task A_sentence_is_recorded_from_the_lesson_and_assessed_against_its_text()
    {
        var (_, _, page) = await OpenCourseAsync("Say it", LessonType.Dialogue, "",
            ("Good morning,／how are you?", "", PronunciationType.None),
            ("I am fine.", "", PronunciationType.None));
        fx.Host.Run($"tap {AppFixture.TapOf(page, "Say it")}");
        page = fx.WaitFor(p => p.Contains("(LessonItemPage)") && p.Contains("I am fine."), TimeSpan.FromSeconds(20));
        // 🎙️ on the lesson page opens the recording page for the first sentence.
        page = fx.WaitFor(p => p.Contains("(RecordingPage)"), TimeSpan.FromSeconds(20), $"tap {AppFixture.Button(page, "🎙️")}");
        Assert.Contains("Good morning, how are you?", page);

        // Nothing recorded yet: nothing to assess.
        page = fx.WaitFor(p => p.Contains("請先錄音再分析"), TimeSpan.FromSeconds(10), $"tap {AppFixture.NumberNear(page, "button \"📊", "button")}");

        // This machine has no microphone: the recording is silent, and the plain scoring finds no word said.
        page = fx.Host.Run($"tap {AppFixture.NumberNear(page, "開始錄音", "button")}");
        // Records for one second before stopping.
        Thread.Sleep(1000);
        page = fx.Host.Run($"tap {AppFixture.NumberNear(page, "停止錄音", "button")}");
        page = fx.WaitFor(p => p.Contains("Score : 0.0"), TimeSpan.FromSeconds(20), $"tap {AppFixture.NumberNear(page, "button \"📊", "button")}");
        // The analysis lists the words of the sentence without punctuation, separated by slashes.
        Assert.Contains("chars of html: Good / morning / how / are / you", page);

        // 下一筆 moves to the next sentence and clears the earlier analysis.
        page = fx.Host.Run($"tap {AppFixture.NumberNear(page, "下一筆", "button")}");
        Assert.Contains("I am fine.", page);
        Assert.DoesNotContain("Good / morning", page);   // the analysis is of the sentence before
    }

    [Fact]
    public async Task A_video_plays_its_subtitles_a_word_of_a_cue_is_graded_and_the_panes_switch()
    {
        TwoPanes(true);
        // A fresh video id means no subtitle file exists for it yet.
        var videoId = "v" + Guid.NewGuid().ToString("N")[..10];
        var (userId, _, page) = await OpenCourseAsync("Clip", LessonType.Video, videoId, ("See you later.", "", PronunciationType.None));
        fx.Host.Run($"tap {AppFixture.TapOf(page, "Clip")}");
        page = fx.WaitFor(p => p.Contains("(TabletHostPage)") && p.Contains("無法取得字幕檔"), TimeSpan.FromSeconds(30));

        // ↻ before the video has subtitles: the app says so.
        fx.WaitFor(p => p.Contains("無法取得字幕"), TimeSpan.FromSeconds(20), $"tap {AppFixture.NumberNear(page, "toolbar \"↻\"", "toolbar")}");
        // Dismisses the alert that says no subtitles were found.
        fx.Host.Run("answer OK");
        // The subtitle file is written into youtube-subtitles under the app's base folder, named
        // after the video id, with a single cue from 0.5 s to 30 s.
        var folder = Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, "youtube-subtitles")).FullName;
        File.WriteAllText(Path.Combine(folder, videoId + ".vtt"), "WEBVTT - Clip\n\n00:00:00.500 --> 00:00:30.000\nGood morning, how are you?\n");
        fx.Host.Run($"tap {AppFixture.NumberNear(page, "toolbar \"↻\"", "toolbar")}");
        // After ↻ the player shows its clock at 0.0 s, and the missing-subtitles message is gone.
        page = fx.WaitFor(p => p.Contains("▶ 0.0 s Clip") && !p.Contains("無法取得字幕檔"), TimeSpan.FromSeconds(20));

        // ▶: the player's clock runs into the cue, shown with its translation; a word of it graded Hard.
        var web = WebOf(page, "yt_player");
        fx.Host.Run($"tap {web} ▶");
        // Playing moves the clock into the cue, which shows with its translation.
        page = fx.WaitFor(p => p.Contains("Good morning, how are you?📢 [zh-TW] Good morning, how are you?"), TimeSpan.FromSeconds(10));
        fx.Host.Run($"tap {web} morning");
        fx.WaitFor(p => p.Contains("you? morning [zh-TW] morning"), TimeSpan.FromSeconds(20));
        // Tapping 2 grades the tapped word, which the check below expects to be Hard.
        fx.Host.Run($"tap {web} 2");
        using var server = fx.Server.Services.CreateScope();
        var db = server.ServiceProvider.GetRequiredService<RemoteDbContext>();
        var end = DateTime.UtcNow.AddSeconds(20);
        while (!await db.LexemeGrades.AnyAsync(x => x.UserId == userId) && DateTime.UtcNow < end) await Task.Delay(200);
        var grade = await db.LexemeGrades.SingleAsync(x => x.UserId == userId);
        Assert.Equal(("en:morning", FsrsGrade.Hard), (grade.LexemeKey, grade.Grade));

        // The right pane: lesson items → reading → flashcards → (video only) → lesson items.
        page = fx.Host.Run($"tap {AppFixture.NumberNear(page, "toolbar \"📝\"", "toolbar")}");
        page = fx.WaitFor(p => p.Contains("toolbar \"📖\"") && p.Contains("chars of html: See you later.📢"), TimeSpan.FromSeconds(20));
        fx.Host.Run($"tap {AppFixture.NumberNear(page, "toolbar \"📖\"", "toolbar")}");
        page = fx.WaitFor(p => p.Contains("toolbar \"🗂\""), TimeSpan.FromSeconds(20));
        Assert.Contains("button \"開始\"", page);   // the flashcards of the lesson
        // Turned off again so later tests open video lessons in one pane.
        TwoPanes(false);
    }
}
