using System.Text.RegularExpressions;
using ClosedXML.Excel;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using RenraVel.Helpers;
using Zalrator.Data;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;

namespace RenraVel.Tests;

/// <summary>A lesson made from pasted text, a YouTube video's subtitles made a lesson, words imported from Excel.</summary>
[Collection("app")]
public sealed class ImportJobTests(AppFixture fx)
{
    /// <summary>
    /// Timeout for each page wait; database polling through AppFixture.Until keeps its own fixed 30
    /// s.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(30);

    /// <summary>A signed-in account that learns English from Traditional Chinese, with credits for the cloud work.</summary>
    private async Task<string> NewUserAsync()
    {
        // A new confirmed server account with password "secret12", logged in through the app's
        // AuthApiClient.
        var user = await fx.SignInAsync();
        // What the log-in page sets for a member who is no editor (the client call alone does not).
        RenraVel.Models.UserSession.Instance.OwnerId = user.Id;
        // AppSettings are statics shared by every test of the collection, so each test sets them
        // again; the alerts checked below are in Traditional Chinese because of this app language.
        AppSettings.AppLanguage = "zh-TW";
        AppSettings.LangTarget = "en";
        AppSettings.LangNative = "zh-TW";
        var langs = fx.Get<IUserLanguageRepository>();
        // Stored through UpsertLocalAsync, one row for the learned language and one for the native
        // one.
        await langs.UpsertLocalAsync(new UserLanguage { UserId = user.Id, Language = "en", IsTarget = true });
        await langs.UpsertLocalAsync(new UserLanguage { UserId = user.Id, Language = "zh-TW", IsNative = true });
        using var scope = fx.Server.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<RemoteDbContext>();
        // Added straight to the server's database in a scope of its own, which is disposed when
        // the method returns.
        db.UserCredits.Add(new UserCredit { UserId = user.Id, CurrentCredits = 500 });
        await db.SaveChangesAsync();
        return user.Id;
    }

    /// <summary>The number of the element of that kind whose text is exactly <paramref name="text"/>.</summary>
    private static string No(string page, string kind, string text)
    {
        // The pattern wants the whole quoted text right after "[n] kind"; Regex.Escape keeps
        // characters such as the "+" of "+📄" literal, where they would otherwise act as
        // quantifiers.
        var m = Regex.Match(page, $@"\[(\d+)\] {kind} ""{Regex.Escape(text)}""");
        Assert.True(m.Success, $"no {kind} \"{text}\" on the page:\n{page}");
        return m.Groups[1].Value;
    }

    /// <summary>
    /// NumberNear finds the placeholder's line (an exact match first, else one containing it) and
    /// takes the first "] entry" line from there down.
    /// </summary>
    private static string Entry(string page, string placeholder) => AppFixture.NumberNear(page, placeholder, "entry");

    /// <summary>Stores a video's WebVTT subtitles where the stand-in's api/youtube/import reads them.</summary>
    private static void Subtitles(string videoId, string vtt)
        => File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, "youtube-subtitles")).FullName, videoId + ".vtt"), vtt);

    /// <summary>
    /// Opens the library with "go ///mylibrary" and waits for its "+📄" toolbar item, so callers can
    /// look that item up on the returned page.
    /// </summary>
    private string Library() => fx.WaitFor(p => p.Contains("(LessonPage) //mylibrary") && p.Contains("+📄"), Wait, "go ///mylibrary");

    /// <summary>Answers the alert the page shows with <paramref name="text"/>, and returns the page.</summary>
    private string Alert(string text)
    {
        // The page is captured while the alert still shows, so callers can assert on what was
        // behind it before it is dismissed.
        var page = fx.WaitFor(p => p.Contains(text), Wait);
        fx.Host.Run("answer OK");
        return page;
    }

    /// <summary>Translates the editor's text and saves the lesson; returns the library page that shows it.</summary>
    private string TranslateAndSave(string page, string title)
    {
        // Waits for the translation to finish before saving, since the save button is tapped only
        // after the alert.
        fx.Host.Run($"tap {No(page, "button", "A⇆文")}");
        page = Alert("翻譯完成!");
        fx.Host.Run($"tap {No(page, "button", "💾")}");
        return fx.WaitFor(p => p.Contains("(LessonPage) //mylibrary") && p.Contains(title), Wait);
    }

    [Fact]
    public async Task A_lesson_made_from_pasted_text_is_translated_saved_and_given_words_and_phrases()
    {
        var userId = await NewUserAsync();
        // A random suffix keeps titles unique, as all tests share one server database and lookups
        // below go by title.
        var title = "Walk " + Guid.NewGuid().ToString("N")[..6];
        // The first command taps "+📄" on the library page; WaitFor then polls until the import
        // page shows.
        var page = fx.WaitFor(p => p.Contains("(ImportLessonPage)"), Wait, $"tap {No(Library(), "toolbar", "+📄")}");
        fx.Host.Run($"type {Entry(page, "input title here")} {title}");

        // Text in another language than the one learned is refused.
        fx.Host.Run($"type {Entry(page, "input context here")} 我每天早上去公園散步。");
        fx.Host.Run($"tap {No(page, "button", "A⇆文")}");
        Alert("您輸入的內容不是目前的學習語言");

        fx.Host.Run($"type {Entry(page, "input context here")} I walk to the park every morning. The air is fresh, and the birds sing.");
        fx.Host.Run($"tap {No(page, "button", "A⇆文")}");
        page = Alert("翻譯完成!");
        // Both sentences of the pasted text appear, in order, each followed by its translation
        // line.
        Assert.Contains("[zh-TW] I walk to the park every morning.\n[zh-TW] The air is fresh, and the birds sing.", page);
        Assert.Contains($"entry \"\": [zh-TW] {title}", page);
        fx.Host.Run($"tap {No(page, "button", "💾")}");
        page = fx.WaitFor(p => p.Contains("(LessonPage) //mylibrary") && p.Contains(title), Wait);

        // The save reaches the server asynchronously, so the lesson row is polled for.
        var lesson = await AppFixture.Until(() => fx.ServerAsync(db => db.Lessons.FirstOrDefaultAsync(l => l.LessonTitle == title)), l => l != null);
        Assert.Equal(userId, lesson.OwnerId);
        Assert.Equal(2, await fx.ServerAsync(db => db.LessonItems.CountAsync(i => i.LessonUid == lesson.LessonUid && i.ItemType == LessonItemType.Sentence)));

        // Opened from the library, the lesson gets its new words and phrases by AI; it stays outside
        // the course that this user has.
        fx.Host.Run($"item {AppFixture.NumberNear(page, "] list", "list")} 1");
        page = fx.WaitFor(p => p.Contains($"== {title} (LessonItemPage)"), Wait);
        var courseUid = Guid.NewGuid().ToString();
        // A course row of this user placed only in the local database; the assertion after the AI
        // search checks the lesson did not join it, and the row is deleted again so other tests
        // never see it.
        await fx.LocalAsync(db => { db.Lessons.Add(new Lesson { LessonUid = courseUid, LangTarget = "en", LessonType = LessonType.Course, LessonTitle = "Course " + title, OwnerId = userId, CreatedBy = userId, UpdatedBy = userId }); return db.SaveChangesAsync(); });
        page = fx.WaitFor(p => p.Contains("(ImportLessonPage)") && p.Contains("AI找生字/片語"), Wait, $"tap {No(page, "toolbar", "找生字/片語")}");
        // Asks for 3 words and 1 phrase; the alert then has to report exactly these counts.
        fx.Host.Run($"type {AppFixture.NumberNear(page, "生字", "entry")} 3");
        fx.Host.Run($"type {AppFixture.NumberNear(page, "片語", "entry")} 1");
        fx.Host.Run($"tap {No(page, "button", "AI找生字/片語")}");
        page = Alert("找到 3 生字 / 1 片語");
        Assert.Null(await fx.LocalAsync(db => db.Lessons.Where(l => l.LessonUid == lesson.LessonUid).Select(l => l.CourseUid).SingleAsync()));
        await fx.LocalAsync(db => db.Lessons.Where(l => l.LessonUid == courseUid).ExecuteDeleteAsync());
        Assert.Contains("walk\n", page);
        Assert.Contains("I walk to\n", page);
        // Three word items must reach the server; sorting makes the check independent of the order
        // the AI returned them in.
        var words = await AppFixture.Until(() => fx.ServerAsync(db => db.LessonItems.Where(i => i.LessonUid == lesson.LessonUid && i.ItemType == LessonItemType.Word).Select(i => i.TargetChunks).ToListAsync()), w => w.Count == 3);
        Assert.Equal(["I", "to", "walk"], words.Order());
        // Lemmas are lower-cased locally, so "I" is stored as "i".
        Assert.Equal(3, await fx.LocalAsync(db => db.Words.CountAsync(w => w.Lemma == "i" || w.Lemma == "walk" || w.Lemma == "to")));
        Assert.True(await fx.LocalAsync(db => db.WordForms.AnyAsync(f => f.LangTarget == "en" && f.FormTextNorm == "i")));

        // An AI lookup renews the first word: on the server its item then stands for the word.
        fx.Host.Run($"menu {Regex.Match(page, @"\[(\d+)\] menu \[AI Lookup \| Delete\]").Groups[1].Value} 1");
        // The renewed item points at a Word row by SourceTable and SourceId, and that row has to
        // exist on the server.
        var renewed = await AppFixture.Until(() => fx.ServerAsync(db => db.LessonItems.FirstOrDefaultAsync(i => i.LessonUid == lesson.LessonUid && i.SourceTable == "Word")), i => i != null);
        Assert.True(await fx.ServerAsync(db => db.Words.AnyAsync(w => w.WordId == renewed.SourceId)));

        // A word dropped from the lesson.
        page = fx.Host.Run($"menu {Regex.Match(page, @"\[(\d+)\] menu \[AI Lookup \| Delete\]").Groups[1].Value} 2");
        page = fx.WaitFor(p => Regex.IsMatch(p, @"list \(2 items\)"), Wait);
        // Counting only rows not flagged IsToDelete: three words minus the one dropped.
        Assert.Equal(2, await fx.LocalAsync(db => db.LessonItems.CountAsync(i => i.LessonUid == lesson.LessonUid && i.ItemType == LessonItemType.Word && !i.IsToDelete)));

        // Opened again, the lesson pulls its items as the server holds them; a word deleted after that leaves the list, and its server row is flagged.
        string OpenLesson(string shown) => fx.WaitFor(p => p.Contains($"== {title} (LessonItemPage)") && p.Contains(shown), Wait, $"item {AppFixture.NumberNear(Library(), "] list", "list")} 1");
        page = OpenLesson("");
        var stored = await fx.ServerAsync(db => db.LessonItems.Where(i => i.LessonUid == lesson.LessonUid).Select(i => i.UpdatedAt).ToListAsync());
        // The pull has landed once every UpdatedAt the server holds also appears locally.
        await AppFixture.Until(() => fx.LocalAsync(db => db.LessonItems.Where(i => i.LessonUid == lesson.LessonUid).Select(i => i.UpdatedAt).ToListAsync()), l => stored.All(l.Contains));
        page = fx.WaitFor(p => p.Contains("[native] to"), Wait, $"tap {No(page, "toolbar", "找生字/片語")}");
        // Deletes the word whose native line reads "to" from the editor.
        fx.Host.Run($"menu {AppFixture.NumberNear(page, "[native] to", "menu")} 2");
        fx.WaitFor(p => !p.Contains("[native] to"), Wait);
        // The server keeps the row and only flags it, so later pulls carry the deletion.
        Assert.True(await fx.ServerAsync(db => db.LessonItems.AnyAsync(i => i.LessonUid == lesson.LessonUid && i.TargetChunks == "to" && i.IsToDelete)));

        // Opened again, the lesson pulls the flagged row; the word is on neither the lesson's list nor the editor's.
        OpenLesson("");
        // The flagged row must reach the local database before the lists are checked.
        await AppFixture.Until(() => fx.LocalAsync(db => db.LessonItems.AnyAsync(i => i.LessonUid == lesson.LessonUid && i.TargetChunks == "to" && i.IsToDelete)), pulled => pulled);
        page = OpenLesson("The air is fresh");
        page = fx.Host.Run($"tap {No(page, "button", "單字")}");
        Assert.DoesNotContain("[native] to", page);
        // One word left: three found, one dropped from the lesson and "to" deleted in the editor.
        Assert.Contains("list (1 items)", page);
        page = fx.WaitFor(p => p.Contains("[native] I walk to"), Wait, $"tap {No(page, "toolbar", "找生字/片語")}");
        Assert.DoesNotContain("[native] to", page);
    }

    [Fact]
    public async Task A_youtube_videos_subtitles_are_chunked_and_saved_as_a_video_lesson()
    {
        await NewUserAsync();
        var videoId = "v" + Guid.NewGuid().ToString("N")[..10];
        var title = "Park " + videoId;
        Subtitles(videoId, $"""
            WEBVTT - {title}

            00:00:00.500 --> 00:00:03.000
            Hello everyone, welcome back.

            00:00:03.000 --> 00:01:06.200
            Today we walk <c>to the park.</c>
            """);

        var page = fx.WaitFor(p => p.Contains("(ImportYTSubtitlePage)"), Wait, $"tap {No(Library(), "toolbar", "+🎬")}");
        var url = Entry(page, "input youtube url here");
        // A URL not on YouTube is refused by the page before any import.
        fx.Host.Run($"type {url} https://example.com/watch?v={videoId}");
        fx.Host.Run($"tap {No(page, "button", "+")}");
        Alert("不是正確的Youtube url");

        fx.Host.Run($"type {url} https://www.youtube.com/watch?v={videoId}");
        // The import has filled in the title and the joined article from the subtitle file.
        page = fx.WaitFor(p => p.Contains($"\"title\": {title}") && p.Contains("Hello everyone, welcome back. Today we walk to the park.") && p.Contains("entry \"\": A"),
            Wait, $"tap {No(page, "button", "+")}");
        // Chunking puts the second sentence on a line of its own.
        page = fx.WaitFor(p => p.Contains("welcome back.\nToday we walk"), Wait, $"tap {No(page, "button", "Chunking")}");

        // ➡ carries the video's title over into the lesson editor.
        page = fx.WaitFor(p => p.Contains("(ImportLessonPage)") && p.Contains($"input title here\": {title}"), Wait, $"tap {No(page, "button", "➡")}");
        TranslateAndSave(page, title);

        var lesson = await AppFixture.Until(() => fx.ServerAsync(db => db.Lessons.FirstOrDefaultAsync(l => l.LessonTitle == title)), l => l != null);
        Assert.Equal((LessonType.Video, videoId, "00:01:06"), (lesson.LessonType, lesson.VideoId, lesson.Duration));
        // One item per sentence of the two cues.
        Assert.Equal(2, await fx.ServerAsync(db => db.LessonItems.CountAsync(i => i.LessonUid == lesson.LessonUid)));
    }

    [Fact]
    public async Task A_youtube_videos_subtitles_chunked_by_ai_are_saved_as_the_lessons_sentences()
    {
        await NewUserAsync();
        var videoId = "v" + Guid.NewGuid().ToString("N")[..10];
        var title = "Ferry " + videoId;
        Subtitles(videoId, $"WEBVTT - {title}\n\n00:00:00.500 --> 00:00:03.000\nThe ferry leaves at nine, so we hurry.\n\n00:00:03.000 --> 00:00:06.000\nGulls follow the boat across the bay.\n");

        var page = fx.WaitFor(p => p.Contains("(ImportYTSubtitlePage)"), Wait, $"tap {No(Library(), "toolbar", "+🎬")}");
        fx.Host.Run($"type {Entry(page, "input youtube url here")} https://www.youtube.com/watch?v={videoId}");
        page = fx.WaitFor(p => p.Contains($"\"title\": {title}") && p.Contains("entry \"\": A"), Wait, $"tap {No(page, "button", "+")}");
        // Chunks are separated by full-width slashes; the same strings must be stored on the
        // server in OrderNo order.
        string[] lines = ["The ferry leaves／at nine,／so we hurry.", "Gulls follow the／boat across the／bay."];
        page = fx.WaitFor(p => p.Contains(string.Join("\n", lines)), Wait, $"tap {No(page, "button", "AI Chunking")}");

        page = fx.WaitFor(p => p.Contains("(ImportLessonPage)") && p.Contains($"input title here\": {title}"), Wait, $"tap {No(page, "button", "➡")}");
        TranslateAndSave(page, title);

        var lesson = await AppFixture.Until(() => fx.ServerAsync(db => db.Lessons.FirstOrDefaultAsync(l => l.LessonTitle == title)), l => l != null);
        Assert.Equal(lines, await fx.ServerAsync(db => db.LessonItems.Where(i => i.LessonUid == lesson.LessonUid).OrderBy(i => i.OrderNo).Select(i => i.TargetChunks).ToArrayAsync()));
    }

    [Fact]
    public async Task A_course_of_two_lessons_made_on_the_import_page_reaches_another_users_lesson_sync()
    {
        await NewUserAsync();
        var course = "Bakery " + Guid.NewGuid().ToString("N")[..6];
        foreach (var title in new[] { course + " one", course + " two" })
        {
            var page = fx.WaitFor(p => p.Contains("(ImportLessonPage)"), Wait, $"tap {No(Library(), "toolbar", "+📄")}");
            if (title.EndsWith("one"))
            {
                // The placeholder is matched exactly as the page shows it; only the first lesson
                // creates the course.
                fx.Host.Run($"type {Entry(page, "Coure Title")} {course}");
                // Tapping "+" adds the course and selects it in the picker.
                page = fx.WaitFor(p => p.Contains($"picker \"\": {course}"), Wait, $"tap {No(page, "button", "+")}");
            }
            fx.Host.Run($"type {Entry(page, "input title here")} {title}");
            fx.Host.Run($"type {Entry(page, "input context here")} The bread is still warm. We buy two rolls.");
            TranslateAndSave(page, course);    // the library lists the course
        }
        // Three rows: the course and its two lessons, whose titles all start with the course name.
        var made = await AppFixture.Until(() => fx.ServerAsync(db => db.Lessons.Where(l => l.LessonTitle.StartsWith(course)).Select(l => l.LessonUid).ToListAsync()), l => l.Count == 3);

        // Another user, on a device without them: the library's lesson sync stores the course first.
        await fx.ForgetCourseAsync(await fx.ServerAsync(db => db.Lessons.Where(l => l.LessonTitle == course).Select(l => l.LessonUid).SingleAsync()));
        await fx.SignInAsync();
        fx.Host.Run("go SettingPage");
        Library();
        // The course and both lessons come back through the other user's library sync.
        Assert.Equal(3, await AppFixture.Until(() => fx.LocalAsync(db => db.Lessons.CountAsync(l => made.Contains(l.LessonUid))), n => n == 3));
    }

    [Fact]
    public async Task Words_are_imported_from_an_excel_sheet()
    {
        await NewUserAsync();
        var dir = Directory.CreateTempSubdirectory("renravel-words-").FullName;
        var lemma = "w" + Guid.NewGuid().ToString("N")[..8];
        var path = Path.Combine(dir, "words.xlsx");
        using (var book = new XLWorkbook())
        {
            var sheet = book.AddWorksheet("Words");
            // A header row, a valid word, a row with no lemma, and a second word; only the two
            // rows with a lemma are imported.
            string[][] rows = [["Lemma", "PartOfSpeech", "NativeMeaning", "Level"], [lemma, "n.", "蘋果", "A1"], ["", "v.", "跑", ""], [lemma + "s", "v.", "跑", "A2"]];
            for (var r = 0; r < rows.Length; r++)
                for (var c = 0; c < rows[r].Length; c++)
                    sheet.Cell(r + 1, c + 1).Value = rows[r][c];
            book.SaveAs(path);
        }
        // Same folder, but this file cannot be read as a workbook, so picking it has to show an
        // error.
        File.WriteAllText(Path.Combine(dir, "words.txt"), "not a workbook");

        var page = fx.WaitFor(p => p.Contains("(ImportWordPage)"), Wait, "go ImportWordPage");
        var import = No(page, "button", "Import Words from Excel");

        // A file that is not a workbook: the status line tells.
        fx.WaitFor(p => p.Contains("pick a file"), Wait, $"tap {import}");
        fx.WaitFor(p => p.Contains("Error:"), Wait, $"answer {Path.Combine(dir, "words.txt")}");

        fx.WaitFor(p => p.Contains("pick a file"), Wait, $"tap {import}");
        fx.WaitFor(p => p.Contains($"Imported 2 words: {lemma}, {lemma}s"), Wait, $"answer {path}");
        var word = await fx.LocalAsync(db => db.Words.Include(w => w.Lexeme).SingleAsync(w => w.Lemma == lemma));
        // The imported word also gets a lexeme with the same lemma, and both languages come from
        // the settings set in NewUserAsync.
        Assert.Equal(("en", "zh-TW", "n.", "蘋果", "A1", lemma), (word.LangTarget, word.LangNative, word.PartOfSpeech, word.NativeMeaning, word.Level, word.Lexeme.Lemma));
    }
}
