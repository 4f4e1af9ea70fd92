/*
 * Exercises the lesson pages of the running app: the official and published tabs, a course's
 * lesson list with its row menu, and the note editor for a lesson. Each test registers a new guest
 * through NewUserAsync and seeds lessons, either straight into the test server's database through
 * OnServerAsync or through the app's local lesson service. It then drives the UI through the
 * fixture's host and polls the server and local databases until the expected rows appear. List and
 * ItemNo turn the host's page text into the list and item numbers that the item command takes, and
 * OpenCourse chains them to reach a course's lesson list.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using RenraVel.Helpers;
using RenraVel.Services.Api;
using RenraVel.Services.LocalServices;
using Zalrator.Data;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;

namespace RenraVel.Tests;

/// <summary>The lesson tabs, a course's lesson list with its actions, and notes on a lesson.</summary>
[Collection("app")]
public sealed class LessonJobTests(AppFixture fx)
{
    /// <summary>
    /// One wait used for every page transition in these tests.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);

    /// <summary>A new guest who learns Japanese from English, as the language pages leave it.</summary>
    private async Task<string> NewUserAsync()
    {
        // Registers a guest on the server and takes its user id from the response's Data.
        var userId = (await fx.Get<AuthApiClient>().AutoRegisterAsync("A", default)).Data.UserId;
        AppSettings.AppLanguage = "en";
        AppSettings.LangTarget = "ja";
        AppSettings.LangNative = "en";
        var langs = fx.Get<IUserLanguageRepository>();
        // Storing ja as the target and en as the native language locally gives the user a finished
        // language setup.
        await langs.UpsertLocalAsync(new UserLanguage { UserId = userId, Language = "ja", IsTarget = true });
        await langs.UpsertLocalAsync(new UserLanguage { UserId = userId, Language = "en", IsNative = true });
        return userId;
    }

    /// <summary>
    /// The first eight characters of a new guid are used as title suffixes, which keeps titles
    /// apart among tests that share the app and server.
    /// </summary>
    private static string Uid() => Guid.NewGuid().ToString();

    /// <summary>
    /// Defaults: a public A1 lesson in ja, outside any course when courseUid is null; ownerId also
    /// becomes CreatedBy. These tests expect an ownerless lesson under the official tab and one
    /// with an owner under the published tab.
    /// </summary>
    private static Lesson NewLesson(string uid, string title, LessonType type = LessonType.Dialogue, string courseUid = null, string ownerId = null) => new()
    {
        LessonUid = uid, LessonTitle = title, LessonType = type, CourseUid = courseUid, OwnerId = ownerId, CreatedBy = ownerId,
        Level = "A1", LangTarget = "ja", Visibility = VisibilityLevel.Public, CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow,
    };

    private async Task OnServerAsync(Func<RemoteDbContext, Task> work)
    {
        using var scope = fx.Server.Services.CreateScope();
        // The context lives only while work runs and is disposed with the scope.
        await work(scope.ServiceProvider.GetRequiredService<RemoteDbContext>());
    }

    /// <summary>The number of the list on the page (the lesson grid or the course's list).</summary>
    private static string List(string page) => AppFixture.NumberNear(page, "] list", "list");

    /// <summary>
    /// Counts list entries from the first "] list" line on: every line that is only digits and a
    /// dot starts an entry, and the title's line returns the count so far. For lines "1.", "Alpha",
    /// "2.", "Beta" it returns 2 for Beta, which is the 1-based number the item command takes.
    /// </summary>
    private static int ItemNo(string page, string title)
    {
        // Starting at the list header keeps numbered lines that appear earlier on the page out of
        // the count.
        var items = page[page.IndexOf("] list", StringComparison.Ordinal)..].Split('\n');
        var no = 0;
        foreach (var line in items)
        {
            if (System.Text.RegularExpressions.Regex.IsMatch(line.Trim(), @"^\d+\.$")) no++;
            // The trimmed line must equal the title, so a line that only contains it does not
            // match.
            if (line.Trim() == title) return no;
        }
        // A missing title fails the test with the whole page text in the message.
        throw new Xunit.Sdk.XunitException($"no \"{title}\" in the list:\n{page}");
    }

    [Fact]
    public async Task The_tabs_list_official_and_published_lessons_from_the_server_and_open_one()
    {
        await NewUserAsync();
        var official = "Official " + Uid()[..8];
        var published = "Published " + Uid()[..8];
        await OnServerAsync(async db =>
        {
            db.Lessons.Add(NewLesson(Uid(), official));
            // Only this lesson has an owner, so the tabs below are expected to show it under
            // published and not under official.
            db.Lessons.Add(NewLesson(Uid(), published, ownerId: "P000000001"));
            await db.SaveChangesAsync();
        });

        var page = fx.WaitFor(p => p.Contains("(LessonPage) //official") && p.Contains(official), Wait, "go //official");
        Assert.DoesNotContain(published, page);
        page = fx.WaitFor(p => p.Contains("(LessonPage) //published") && p.Contains(published), Wait, "go //published");
        // Each tab lists only its own kind, so neither title appears on the other tab.
        Assert.DoesNotContain(official, page);

        // A keyword that no lesson has: nothing listed, and the hint shows.
        page = fx.Host.Run($"type {AppFixture.NumberNear(page, "請輸入關鍵字", "entry")} zzz-none");
        // Searches with a keyword no lesson has; the list is empty and the hint text shows.
        page = fx.WaitFor(p => p.Contains("list (0 items)") && p.Contains("請按右上方"), Wait, $"tap {AppFixture.NumberNear(page, "請輸入關鍵字", "button")}");
        // published[..9] is "Published" without the space or the unique suffix, so other published
        // lessons can match too; ItemNo picks the right row below.
        page = fx.Host.Run($"type {AppFixture.NumberNear(page, "請輸入關鍵字", "entry")} {published[..9]}");
        page = fx.WaitFor(p => p.Contains(published), Wait, $"tap {AppFixture.NumberNear(page, "請輸入關鍵字", "button")}");

        fx.Host.Run($"item {List(page)} {ItemNo(page, published)}");
        // The opened page's header is "== " plus the lesson title and the page name.
        fx.WaitFor(p => p.Contains($"== {published} (LessonItemPage)"), Wait);
    }

    /// <summary>Opens an official course from its tab; returns its lesson list page.</summary>
    private string OpenCourse(string course)
    {
        var page = fx.WaitFor(p => p.Contains("(LessonPage) //official") && p.Contains(course), Wait, "go //official");
        fx.Host.Run($"item {List(page)} {ItemNo(page, course)}");
        // The list must be non-empty as well, because the course's lessons fill in after the page
        // itself appears.
        return fx.WaitFor(p => p.Contains($"== {course} (LessonListPage)") && !p.Contains("list (0 items)"), Wait);
    }

    /// <summary>
    /// The number of the row menu nearest the given title.
    /// </summary>
    private static string MenuOf(string page, string title) => AppFixture.NumberNear(page, title, "menu");

    [Fact]
    public async Task In_a_course_a_lesson_is_liked_added_to_my_library_removed_and_opened()
    {
        var userId = await NewUserAsync();
        string course = "Course " + Uid()[..8], courseUid = Uid(), lessonUid = Uid();
        await OnServerAsync(async db =>
        {
            db.Lessons.Add(NewLesson(courseUid, course, LessonType.Course));
            // The child lesson is linked to the course through CourseUid; the course itself has
            // LessonType.Course.
            db.Lessons.Add(NewLesson(lessonUid, "Lesson of " + course, courseUid: courseUid));
            await db.SaveChangesAsync();
        });

        var page = OpenCourse(course);
        // The button next to the lesson's title is expected to like it: the page shows the smiley
        // button with a count of 1, and the server holds one like for this user.
        page = fx.WaitFor(p => System.Text.RegularExpressions.Regex.IsMatch(p, @"button ""☻""\s+1\s"), Wait, $"tap {AppFixture.NumberNear(page, "Lesson of " + course, "button")}");
        Assert.Equal(1, await fx.ServerAsync(db => db.LessonLikes.CountAsync(x => x.LessonUid == lessonUid && x.UserId == userId)));

        fx.Host.Run($"menu {MenuOf(page, "Lesson of " + course)} 2");   // Add to My Library
        // Adding to the library is checked on the server and locally, and the link must not carry
        // the delete flag.
        var link = await AppFixture.Until(() => fx.ServerAsync(db => db.UserLessonLinks.FirstOrDefaultAsync(x => x.LessonUid == lessonUid && x.UserId == userId)), l => l != null);
        Assert.False(link.IsToDelete);
        Assert.True(await fx.LocalAsync(db => db.UserLessonLinks.AnyAsync(x => x.LessonUid == lessonUid && x.UserId == userId && !x.IsToDelete)));

        // Remove Link asks first: "no" keeps the link.
        page = fx.Host.Run($"menu {MenuOf(page, "Lesson of " + course)} 3");
        Assert.Contains("是否移除", page);
        // Answering no to the removal prompt keeps the server link unflagged.
        fx.Host.Run("answer 否");
        Assert.False((await fx.ServerAsync(db => db.UserLessonLinks.SingleAsync(x => x.LessonUid == lessonUid && x.UserId == userId))).IsToDelete);
        page = fx.Host.Run($"menu {MenuOf(page, "Lesson of " + course)} 3");
        page = fx.Host.Run("answer 是");
        // Answering yes leaves the list at 0 items.
        Assert.Contains("list (0 items)", page);
        // Removal keeps the server row and sets IsToDelete, so the link is flagged and not
        // dropped.
        link = await AppFixture.Until(() => fx.ServerAsync(db => db.UserLessonLinks.SingleAsync(x => x.LessonUid == lessonUid && x.UserId == userId)), l => l.IsToDelete);
        Assert.True(link.IsToDelete);

        page = fx.Host.Run("back");
        page = OpenCourse(course);
        // After reopening the course, the lesson is opened through its tap target instead of the
        // item command, and its page must still load.
        fx.Host.Run($"tap {AppFixture.NumberNear(page, "tap", "tap")}");
        fx.WaitFor(p => p.Contains($"== Lesson of {course} (LessonItemPage)"), Wait);
    }

    [Fact]
    public async Task A_lesson_made_on_one_install_shows_on_a_fresh_one_and_its_maker_archives_and_deletes_lessons()
    {
        var userId = await NewUserAsync();
        string course = "Made " + Uid()[..8], courseUid = Uid(), one = Uid(), two = Uid(), itemUid = Uid();
        // As an editor's import saves them: official (no owner), made by this user.
        var lessons = fx.Get<ILessonLocalService>();
        // CreatedBy is this user while OwnerId stays null, so the lessons count as official ones
        // made by the user.
        Lesson Made(string uid, string title, LessonType type, string parent) { var l = NewLesson(uid, title, type, parent); l.CreatedBy = userId; return l; }
        // The course carries no items or translations.
        await lessons.AddLessonSentencesAsync(Made(courseUid, course, LessonType.Course, null), [], [], null);
        // One sentence item whose chunks are split by '／', plus an English translation of the
        // lesson title.
        await lessons.AddLessonSentencesAsync(Made(one, "First of " + course, LessonType.Dialogue, courseUid),
            [new LessonItem { LessonItemUid = itemUid, LessonUid = one, OrderNo = 1, TargetChunks = "おはよう／ございます", Native = "Good morning", ItemType = LessonItemType.Sentence }],
            [new Translation { TranslationUid = Uid(), LessonUid = one, SourceTable = "Lesson", SourceField = "LessonTitle", SourceUid = one, SourceLang = "ja", TransLang = "en", TranslationText = "First (en)" }], null);
        await lessons.AddLessonSentencesAsync(Made(two, "Second of " + course, LessonType.Dialogue, courseUid), [], [], null);
        // Waiting for the item on the server shows that the local service uploads what it adds.
        Assert.Equal("おはよう／ございます", (await AppFixture.Until(() => fx.ServerAsync(db => db.LessonItems.FirstOrDefaultAsync(x => x.LessonItemUid == itemUid)), i => i != null))?.TargetChunks);

        // A fresh install: no lessons and no sync marks on the device.
        await fx.ForgetCourseAsync(courseUid);
        var page = OpenCourse(course);
        fx.Host.Run($"item {List(page)} {ItemNo(page, "First of " + course)}");
        // The lesson page shows the item, which had to come from the server because the device no
        // longer holds the course.
        fx.WaitFor(p => p.Contains($"== First of {course} (LessonItemPage)") && p.Contains("おはよう"), Wait);
        // The title's translation is stored locally along with the lesson.
        Assert.True(await AppFixture.Until(() => fx.LocalAsync(db => db.Translations.AnyAsync(x => x.LessonUid == one && x.TranslationText == "First (en)")), x => x));
        page = fx.WaitFor(p => p.Contains("(LessonListPage)"), Wait, "back");

        fx.Host.Run($"menu {MenuOf(page, "Second of " + course)} 5");    // Archive
        // Archive sets the lesson's visibility to Private on the server.
        Assert.Equal(VisibilityLevel.Private, (await AppFixture.Until(() => fx.ServerAsync(db => db.Lessons.SingleAsync(x => x.LessonUid == two)), l => l.Visibility == VisibilityLevel.Private)).Visibility);

        // The archived lesson leaves the list.
        page = fx.WaitFor(p => !p.Contains("Second of " + course), Wait);
        page = fx.Host.Run($"menu {MenuOf(page, "First of " + course)} 6");   // Delete
        page = fx.Host.Run("answer 是");
        Assert.DoesNotContain("First of " + course, page);
        // Delete only flags the lesson: IsToDelete is set on the server row and on the local row.
        Assert.True((await AppFixture.Until(() => fx.ServerAsync(db => db.Lessons.SingleAsync(x => x.LessonUid == one)), l => l.IsToDelete)).IsToDelete);
        Assert.True(await fx.LocalAsync(db => db.Lessons.AnyAsync(x => x.LessonUid == one && x.IsToDelete)));
    }

    [Fact]
    public async Task A_note_on_a_lesson_is_written_saved_and_reopened_and_a_second_save_updates_it()
    {
        var userId = await NewUserAsync();
        string course = "Noted " + Uid()[..8], courseUid = Uid(), lessonUid = Uid();
        await OnServerAsync(async db =>
        {
            db.Lessons.Add(NewLesson(courseUid, course, LessonType.Course));
            db.Lessons.Add(NewLesson(lessonUid, "Lesson of " + course, courseUid: courseUid));
            await db.SaveChangesAsync();
        });

        var page = OpenCourse(course);
        // Menu entry 1 opens the note page, which hosts a web editor at quill203/editor.html.
        page = fx.WaitFor(p => p.Contains("(UserNotePage)") && p.Contains("web quill203/editor.html"), Wait, $"menu {MenuOf(page, "Lesson of " + course)} 1");
        fx.Host.Run($"type {AppFixture.NumberNear(page, "web quill203", "web")} Ohayou is for mornings.");
        fx.Host.Run($"tap {AppFixture.NumberNear(page, "🗃️", "button")}");
        var note = await AppFixture.Until(() => fx.ServerAsync(db => db.UserNotes.FirstOrDefaultAsync(x => x.SourceUid == lessonUid && x.UserId == userId)), n => n != null);
        Assert.Equal("Lesson", note.SourceTable);
        // TextIndex holds the note as plain text, while DeltaJson holds the Quill delta, whose
        // inserted text ends in an escaped newline.
        Assert.Equal("Ohayou is for mornings.", note.TextIndex);
        Assert.Contains("Ohayou is for mornings.\\n", note.DeltaJson);

        fx.WaitFor(p => p.Contains("(LessonListPage)"), Wait, "back");
        // Opening the note again shows the saved text loaded into the editor.
        page = fx.WaitFor(p => p.Contains("editor.html: Ohayou is for mornings."), Wait, $"menu {MenuOf(fx.Host.Run("show"), "Lesson of " + course)} 1");

        // Saving again changes the one note, locally and on the server.
        fx.Host.Run($"type {AppFixture.NumberNear(page, "web quill203", "web")} Konbanwa is for evenings.");
        fx.Host.Run($"tap {AppFixture.NumberNear(page, "🗃️", "button")}");
        note = await AppFixture.Until(() => fx.ServerAsync(db => db.UserNotes.SingleAsync(x => x.SourceUid == lessonUid && x.UserId == userId)), n => n.TextIndex.StartsWith("Konbanwa"));
        Assert.Equal("Konbanwa is for evenings.", note.TextIndex);
        // SingleAsync on the server and the one-element local list show that the second save
        // changed the existing note and added none.
        Assert.Equal(["Konbanwa is for evenings."], await fx.LocalAsync(db => db.UserNotes.Where(x => x.SourceUid == lessonUid && x.UserId == userId).Select(x => x.TextIndex).ToListAsync()));
    }
}
