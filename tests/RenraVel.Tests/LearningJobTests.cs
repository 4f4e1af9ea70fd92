/*
 * Drives the app's learning screens end to end by sending host commands (go, tap, type, menu,
 * answer) and waiting on the text snapshot of the current page. Data is seeded into the local
 * database or sent through the app's own services. The tests then poll the server's
 * RemoteDbContext until the uploaded rows appear or a deadline passes. LearnerAsync must run
 * first, because it signs in and sets the static AppSettings that the pages read;
 * BookWithItemsAsync then needs that user's id. The tests share one fixture through the xUnit
 * "app" collection, so AppSettings and the on-screen navigation carry over from one test to the
 * next.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using RenraVel.Helpers;
using RenraVel.Models;
using Zalrator.Data;
using Zalrator.Domain.Entities;

namespace RenraVel.Tests;

/// <summary>Learning books, their items, flashcards, the review run, quizzes, SRS settings and calendar.</summary>
[Collection("app")]
public sealed class LearningJobTests(AppFixture fx)
{
    /// <summary>A signed-in user learning Japanese from English, with no current book.</summary>
    internal async Task<Zalrator.Identity.AppUser> LearnerAsync()
    {
        // AppSettings is static, so the languages and the current book left by an earlier test are
        // overwritten here before any page is opened.
        var user = await fx.SignInAsync();
        AppSettings.LangTarget = "ja";
        AppSettings.LangNative = "en";
        // Clears any book that an earlier test selected, so the learning page doesn't open on it.
        AppSettings.CurrentLearningBookUid = "";
        // Away from the learning book, so that it appears anew for this user.
        fx.WaitFor(p => p.Contains("(LogViewerPage)"), TimeSpan.FromSeconds(20), "go LogViewerPage");
        return user;
    }

    /// <summary>A book holding a lesson's two words and a sentence, made through the app's own services (uploaded as the app does).</summary>
    internal async Task<(string LbUid, string LessonUid, List<LearningItem> Items)> BookWithItemsAsync(string userId, string title = "Greetings", params (string, string, LessonItemType)[] more)
    {
        // The book goes through the local book service, then its uid is read back by title; Single
        // throws when no book, or more than one book, of this title exists for the user in
        // Japanese.
        var books = fx.Get<RenraVel.Services.ILearningBookLocalService>();
        await books.AddBookAsync(userId, "ja", title);
        var lbUid = (await books.GetListAsync(userId, "ja")).Single(b => b.Title == title).LBUid;

        // A fresh Guid for the lesson uid keeps repeated calls from colliding.
        var lesson = new Lesson { LessonUid = Guid.NewGuid().ToString(), LangTarget = "ja", LessonTitle = "Lesson " + title, Level = "A1", OwnerId = userId, CreatedBy = userId };
        // The three fixed rows always come first, so the extra rows in more get OrderNo 3, 4 and
        // so on.
        var rows = new[] { ("おはよう", "good morning", LessonItemType.Word), ("ありがとう", "thank you", LessonItemType.Word), ("水を飲みます", "I drink water", LessonItemType.Sentence) }.Concat(more);
        var items = new List<LearningItem>();
        await using (var db = await fx.Get<IDbContextFactory<LocalDbContext>>().CreateDbContextAsync())
        {
            db.Lessons.Add(lesson);
            // Index pairs each row with its position, which becomes the lesson item's OrderNo (0,
            // 1, 2, ...).
            foreach (var (i, (target, native, type)) in rows.Index())
            {
                var li = new LessonItem { LessonUid = lesson.LessonUid, TargetChunks = target, ItemType = type, OrderNo = i, Level = "A1" };
                db.LessonItems.Add(li);
                // The translation links the item's Japanese text to its English text through
                // SourceUid; its languages match the ones LearnerAsync sets.
                db.Translations.Add(new Translation { LessonUid = lesson.LessonUid, SourceTable = "LessonItem", SourceField = "Target", SourceUid = li.LessonItemUid, SourceLang = "ja", SourceValue = target, TransLang = "en", TranslationText = native });
                // Each learning item points back at its lesson item through SourceTable/SourceId
                // and files it in the book; SourceType holds the enum's integer value.
                items.Add(new LearningItem { LearningItemUid = Guid.NewGuid().ToString(), UserId = userId, TargetLang = "ja", LBUid = lbUid, SourceTable = "LessonItem", SourceId = li.LessonItemUid, SourceType = (int)type });
            }
            // Lesson, items and translations are saved in one call, before the learning items that
            // refer to them are sent.
            await db.SaveChangesAsync();
        }
        // The learning items are sent through the item service's upsert rather than added to the
        // context, so they take the app's own upload path.
        foreach (var item in items)
            await fx.Get<RenraVel.Services.ILearningItemLocalService>().UploadUpsertAsync(item);
        return (lbUid, lesson.LessonUid, items);
    }

    [Fact]
    public async Task A_review_run_grades_flashcards_stores_the_srs_state_and_history_and_uploads_them()
    {
        var user = await LearnerAsync();
        var (lbUid, _, items) = await BookWithItemsAsync(user.Id);
        // Waits until the first seeded word shows, which proves the book's items reached the page.
        var page = fx.Page("LearningItemPage", p => p.Contains("おはよう"), "go //LearningItemPage");
        fx.Tap(page, "button \"Quiz\"");

        // Three cards per item (audio, native and target prompts).
        page = fx.Page("FlashcardQuizPage", p => p.Contains("Card 1 / 9"));
        Assert.Contains("Lesson Greetings", page);
        Assert.Contains("NEW", page);
        fx.Tap(page, "button \"Flip\"");
        // Once the card is flipped, the Back button and the grade buttons appear.
        page = fx.Page("FlashcardQuizPage", p => p.Contains("button \"Back\""));
        // The FSRS preview of Good on a new card, with the default retention.
        var good = AppFixture.NumberNear(page, "button \"コピー\"", "button");
        // Taps the control three places after the number found beside コピー, relying on the fixed
        // order of the grade buttons; the run then moves to card 2 of 9.
        fx.Host.Run($"tap {int.Parse(good) + 3}");
        page = fx.Page("FlashcardQuizPage", p => p.Contains("Card 2 / 9"));

        await using (var db = await fx.Get<IDbContextFactory<LocalDbContext>>().CreateDbContextAsync())
        {
            // Single requires exactly one SRS state and one history row for this user after a
            // single graded card.
            var state = db.SrsStates.Single(x => x.UserId == user.Id);
            Assert.Equal(FsrsGrade.Good, state.LastGrade);
            // Good on a new card must push the due date more than a day ahead.
            Assert.True(state.DueAt > DateTime.UtcNow.AddDays(1));
            Assert.Equal(FsrsGrade.Good, db.FlashcardHistories.Single(x => x.UserId == user.Id).Grade);
        }
        // Polls for up to 75 seconds, asking the upload service to run on each round, until the
        // server holds both graded rows.
        var end = DateTime.UtcNow.AddSeconds(75);
        bool uploaded;
        do
        {
            await fx.Get<RenraVel.Services.Sync.IUploadSyncService>().TryKickAsync();
            // A new scope each round gives a fresh RemoteDbContext, so rows that arrived since the
            // last round are read from the database.
            using var scope = fx.Server.Services.CreateScope();
            var server = scope.ServiceProvider.GetRequiredService<RemoteDbContext>();
            uploaded = server.SrsStates.Any(x => x.UserId == user.Id && x.LastGrade == FsrsGrade.Good)
                && server.FlashcardHistories.Any(x => x.UserId == user.Id && x.Grade == FsrsGrade.Good);
        } while (!uploaded && DateTime.UtcNow < end && await Task.Delay(500).ContinueWith(_ => true));
        Assert.True(uploaded);
    }

    /// <summary>
    /// Polls the server every 250 ms for this user's book with the given title and returns null
    /// once 20 seconds pass; a new scope and AsNoTracking on each try mean every read comes from
    /// the database.
    /// </summary>
    private async Task<LearningBook> ServerBookAsync(string userId, string title)
    {
        var end = DateTime.UtcNow.AddSeconds(20);
        while (true)
        {
            using var scope = fx.Server.Services.CreateScope();
            var book = scope.ServiceProvider.GetRequiredService<RemoteDbContext>().LearningBooks.AsNoTracking().FirstOrDefault(b => b.UserId == userId && b.Title == title);
            if (book != null || DateTime.UtcNow > end) return book;
            await Task.Delay(250);
        }
    }

    [Fact]
    public async Task Learning_books_are_added_renamed_archived_and_opened_in_the_book_popup_and_kept_on_the_server()
    {
        var user = await LearnerAsync();
        var page = fx.Page("LearningItemPage", null, "go //LearningItemPage");
        // The 📚 toolbar item opens the popup that lists the books.
        fx.Tap(page, "toolbar \"📚\"", "toolbar");
        page = fx.Page("PopupPage", p => p.Contains("My Learning Books"));
        // Types the title into the entry beside "my new book", taps 新增, and waits until the list
        // shows the title and holds count books (one by default).
        string Add(string title, int count = 1)
        {
            fx.Host.Run($"type {AppFixture.NumberNear(page, "\"my new book\"", "entry")} {title}");
            fx.Tap(page, "button \"新增\"");
            return fx.Page("PopupPage", p => p.Contains(title) && p.Contains($"list ({count} items)"));
        }
        page = Add("Verbs");
        Assert.Contains("Total items", page);
        Assert.NotNull(await ServerBookAsync(user.Id, "Verbs"));

        // Rename it; a blank title is not saved and the title stays open for editing.
        var menu = AppFixture.NumberNear(page, "menu [Open", "menu");
        // This menu entry puts the book's title into editing, which shows the 🗃️ save button.
        fx.Host.Run($"menu {menu} 2");
        page = fx.Page("PopupPage", p => p.Contains("button \"🗃️\""));
        var entry = AppFixture.NumberNear(page, "menu [Open", "entry");
        fx.Host.Run($"type {entry}  ");
        fx.Tap(page, "button \"🗃️\"");
        // The save button still being there proves the blank title was refused.
        Assert.Contains("button \"🗃️\"", fx.Host.Run("show"));
        fx.Host.Run($"type {entry} Irregular verbs");
        fx.Tap(page, "button \"🗃️\"");
        page = fx.Page("PopupPage", p => !p.Contains("🗃️") && p.Contains("Irregular verbs"));
        // The server copy is found under the new title; its LBUid is used later to check the
        // archive flag.
        var renamed = await ServerBookAsync(user.Id, "Irregular verbs");
        Assert.NotNull(renamed);

        // Archive it (after the confirmation), then open a new one.
        fx.Host.Run($"menu {AppFixture.NumberNear(page, "menu [Open", "menu")} 3");
        fx.Page("PopupPage", p => p.Contains("確認封存"));
        fx.Host.Run("answer 封存");
        // The archived book leaves the list, so it drops to zero books.
        page = fx.Page("PopupPage", p => p.Contains("list (0 items)"));
        page = Add("Nouns");
        fx.Host.Run($"menu {AppFixture.NumberNear(page, "menu [Open", "menu")} 1");
        // This menu entry opens the book and returns to the learning page with its title shown.
        page = fx.Page("LearningItemPage", p => p.Contains("   Nouns"));
        var nouns = await ServerBookAsync(user.Id, "Nouns");
        // Opening a book makes the server's uid for it the current book in AppSettings.
        Assert.Equal(nouns.LBUid, AppSettings.CurrentLearningBookUid);
        using var scope = fx.Server.Services.CreateScope();
        Assert.True(scope.ServiceProvider.GetRequiredService<RemoteDbContext>().LearningBooks.Single(b => b.LBUid == renamed.LBUid).IsArchived);

        // Delete one (after the confirmation): the popup opened again reads the books anew, without it.
        fx.Tap(page, "toolbar \"📚\"", "toolbar");
        page = fx.Page("PopupPage", p => p.Contains("My Learning Books"));
        // The count of 2 covers Nouns and the new Farm lines.
        page = Add("Farm lines", 2);
        fx.Host.Run($"menu {AppFixture.NumberNear(page, "menu [Open", "menu")} 4");
        fx.Page("PopupPage", p => p.Contains("確認刪除"));
        fx.Host.Run("answer 刪除");
        page = fx.Page("PopupPage", p => p.Contains("list (1 items)"));
        // ❌ closes the popup; reopening it shows whether the list is read again.
        fx.Tap(page, "button \"❌\"");
        fx.Tap(fx.Page("LearningItemPage"), "toolbar \"📚\"", "toolbar");
        page = fx.Page("PopupPage", p => p.Contains("My Learning Books") && p.Contains("Nouns"));
        Assert.DoesNotContain("Farm lines", page);
        fx.Tap(page, "button \"❌\"");
        fx.Page("LearningItemPage");
    }

    [Fact]
    public async Task Srs_settings_are_saved_and_reset_and_the_next_round_holds_at_most_the_new_cards_set()
    {
        var user = await LearnerAsync();
        await BookWithItemsAsync(user.Id);
        var page = fx.Page("LearningItemPage", p => p.Contains("おはよう"), "go //LearningItemPage");
        fx.Tap(page, "toolbar \"⚙️\"", "toolbar");
        page = fx.Page("PopupPage", p => p.Contains("SRS Settings"));
        // Types 2 into the entry beside the max-new-cards label.
        fx.Host.Run($"type {AppFixture.NumberNear(page, "Max new cards per round", "entry")} 2");
        // Save closes the popup.
        fx.Tap(page, "button \"Save\"");
        page = fx.Page("LearningItemPage");
        var settings = fx.Get<RenraVel.Services.ISrsSettingLocalService>();
        // GetAsync returns a tuple whose first item holds the stored settings.
        Assert.Equal(2, (await settings.GetAsync(user.Id)).Item1.MaxNewCardsPerRound);

        fx.Tap(page, "button \"Quiz\"");
        // Three items gave 9 cards before; with the limit at 2 the round holds 2 cards, so the
        // limit counts cards and not items.
        page = fx.Page("FlashcardQuizPage", p => p.Contains("Card 1 / 2"));

        fx.WaitFor(p => p.Contains("(LearningItemPage)"), TimeSpan.FromSeconds(20), "back");
        page = fx.Page("LearningItemPage", p => p.Contains("おはよう"));
        fx.Tap(page, "toolbar \"⚙️\"", "toolbar");
        page = fx.Page("PopupPage", p => p.Contains("SRS Settings"));
        // The popup, reopened, shows the stored value of 2 in its entry.
        Assert.Contains("entry \"\": 2\n", page);
        fx.Tap(page, "button \"Default\"");
        fx.Page("LearningItemPage");
        // Default stores 20 as the limit again.
        Assert.Equal(20, (await settings.GetAsync(user.Id)).Item1.MaxNewCardsPerRound);
    }

    [Fact]
    public async Task Review_history_stamped_behind_this_devices_clock_still_arrives_on_the_next_pull()
    {
        var user = await fx.SignInAsync();
        // Adds a Good review row on the server with CreatedAt and UpdatedAt both set to the given
        // time, and returns it.
        Task<FlashcardHistory> OnServerAsync(DateTime at) => fx.ServerAsync(async db =>
        {
            var row = db.FlashcardHistories.Add(new FlashcardHistory { HistoryUid = Guid.NewGuid().ToString(), UserId = user.Id, SourceTable = "learning_item", SourceRootId = "b", SourceId = "i", SessionType = "Review", Grade = FsrsGrade.Good, CreatedAt = at, UpdatedAt = at }).Entity;
            await db.SaveChangesAsync();
            return row;
        });
        using var app = fx.Services.CreateScope();
        var sync = app.ServiceProvider.GetRequiredService<RenraVel.Services.Sync.IFlashcardHistorySyncService>();
        // The first row is ten minutes old; the pull brings it down and moves this device's
        // last-pull point forward.
        await OnServerAsync(DateTime.UtcNow.AddMinutes(-10));
        await sync.SyncFromRemoteAsync(user.Id);

        // Another device, its clock five minutes behind this one, uploads after that pull.
        var late = await OnServerAsync(DateTime.UtcNow.AddMinutes(-5));
        // The second row is older than the moment of the first pull, so the test passes only if
        // the pull doesn't skip rows stamped before that moment.
        await sync.SyncFromRemoteAsync(user.Id);
        Assert.True(await fx.LocalAsync(db => db.FlashcardHistories.AnyAsync(x => x.HistoryUid == late.HistoryUid)));
    }
}
