using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using RenraVel.Helpers;
using RenraVel.Models;
using Zalrator.Data;
using Zalrator.Domain.Entities;

namespace RenraVel.Tests;

/// <summary>Learning items kept from a lesson and moved between books, self-paced flashcards, the quiz step and the SRS calendar.</summary>
[Collection("app")]
public sealed class LearningJob2Tests(AppFixture fx)
{
    private readonly LearningJobTests _books = new(fx);

    private List<LearningItem> ServerItems(string userId)
    {
        using var scope = fx.Server.Services.CreateScope();
        return scope.ServiceProvider.GetRequiredService<RemoteDbContext>().LearningItems.AsNoTracking().Where(x => x.UserId == userId).ToList();
    }

    private static bool Eventually(Func<bool> pred)
    {
        var end = DateTime.UtcNow.AddSeconds(20);
        while (!pred() && DateTime.UtcNow < end) Thread.Sleep(250);
        return pred();
    }

    /// <summary>A learner whose book "Greetings" holds a lesson's three items, with a second, empty book "Favourites"; the first is open.</summary>
    private async Task<(string UserId, string LbUid, string FavUid, List<LearningItem> Items, string Page)> TwoBooksAsync()
    {
        var user = await _books.LearnerAsync();
        var (lbUid, _, items) = await _books.BookWithItemsAsync(user.Id);
        var books = fx.Get<RenraVel.Services.ILearningBookLocalService>();
        await books.AddBookAsync(user.Id, "ja", "Favourites");
        var favUid = (await books.GetListAsync(user.Id, "ja")).Single(b => b.Title == "Favourites").LBUid;
        AppSettings.CurrentLearningBookUid = lbUid;
        return (user.Id, lbUid, favUid, items, fx.Page("LearningItemPage", p => p.Contains("水を飲みます"), "go //LearningItemPage"));
    }

    [Fact]
    public async Task An_item_is_added_from_its_lesson_page_to_another_book_and_removed_again()
    {
        var (userId, _, favUid, items, page) = await TwoBooksAsync();
        // The lesson button names the lesson of the selected item and opens it.
        fx.Host.Run($"item {AppFixture.NumberNear(page, "] list", "list")} {AppFixture.ItemOf(page, "水を飲みます")}");
        page = fx.Page("LearningItemPage", p => p.Contains("button \"Lesson Greetings\""));
        fx.Host.Run($"tap {AppFixture.NumberNear(page, "button \"Lesson Greetings\"", "button")}");
        page = fx.Page("LessonItemPage", p => p.Contains("水を飲みます") && p.Contains("menu [♡ Favourites | ♥ Greetings]"));

        fx.Host.Run($"menu {AppFixture.NumberNear(page, "menu [♡ Favourites", "menu")} 1");
        page = fx.Page("LessonItemPage", p => p.Contains("menu [♥ Favourites | ♥ Greetings]"));
        var sentence = items[2].SourceId;
        Assert.True(Eventually(() => ServerItems(userId).Any(x => x.LBUid == favUid && x.SourceId == sentence && !x.IsArchived)));

        // Removing it archives it in that book, here and on the server.
        fx.Host.Run($"menu {AppFixture.NumberNear(page, "menu [♥ Favourites", "menu")} 1");
        fx.Page("LessonItemPage", p => p.Contains("menu [♡ Favourites | ♥ Greetings]"));
        Assert.True(Eventually(() => ServerItems(userId).Single(x => x.LBUid == favUid).IsArchived));
        Assert.Equal(3, ServerItems(userId).Count(x => x.LBUid != favUid && !x.IsArchived));
    }

    [Fact]
    public async Task Book_items_are_played_moved_to_another_book_and_archived_here_and_on_the_server()
    {
        var (userId, lbUid, favUid, items, page) = await TwoBooksAsync();
        Credits(userId);
        // Play all speaks each item and its translation through the server (charged, unless an
        // earlier test left that audio in the cache) and stops after the last one.
        page = fx.Host.Run($"tap {AppFixture.NumberNear(page, "button \"▶️\"", "button")}");
        Assert.Contains("button \"⏸️\"", page);
        page = fx.Page("LearningItemPage", p => p.Contains("button \"▶️\"") && p.Contains("button \"Lesson Greetings\""));
        using (var scope = fx.Server.Services.CreateScope())
            Assert.Subset(new[] { "おはよう", "good morning", "ありがとう", "thank you", "水を飲みます", "I drink water" }.Select(t => t.Length).ToHashSet(),
                scope.ServiceProvider.GetRequiredService<RemoteDbContext>().AiUsageLogs.Where(x => x.UserId == userId && x.Feature == "Tts").Select(x => x.CharCount).ToHashSet());

        // The first item listed (least recently changed first) goes to Favourites and out of this
        // book; the second is archived.
        string[] texts = ["おはよう", "ありがとう", "水を飲みます"];
        var listed = texts.OrderBy(t => page.IndexOf(t, page.IndexOf("] list"))).ToList();
        fx.Host.Run($"menu {AppFixture.TapOf(page, listed[0], "menu")} 1");
        page = fx.Page("LearningItemPage", p => p.Contains("menu [♥ Favourites | ♥ Greetings]"));
        fx.Host.Run($"menu {AppFixture.TapOf(page, listed[0], "menu")} 2");
        page = fx.Page("LearningItemPage", p => p.Contains("menu [♥ Favourites | ♡ Greetings]"));
        fx.Host.Run($"menu {AppFixture.TapOf(page, listed[1], "menu")} 2");
        fx.Page("LearningItemPage", p => p.Contains("menu [♥ Favourites | ♡ Greetings]") && p.Contains("menu [♡ Favourites | ♡ Greetings]"));
        Assert.True(Eventually(() => ServerItems(userId).Count(x => x.LBUid == lbUid && x.IsArchived) == 2));
        var server = ServerItems(userId);
        Assert.Equal(items[Array.IndexOf(texts, listed[0])].SourceId, server.Single(x => x.LBUid == favUid && !x.IsArchived).SourceId);
        Assert.Equal(items[Array.IndexOf(texts, listed[2])].SourceId, server.Single(x => x.LBUid == lbUid && !x.IsArchived).SourceId);

        // Favourites shows the moved item.
        fx.WaitFor(p => p.Contains("(LogViewerPage)"), TimeSpan.FromSeconds(20), "go LogViewerPage");
        AppSettings.CurrentLearningBookUid = favUid;
        page = fx.Page("LearningItemPage", p => p.Contains("   Favourites") && p.Contains("list (1 items)"), "go //LearningItemPage");
        Assert.Contains(listed[0], page);
    }

    private void Credits(string userId)
    {
        using var scope = fx.Server.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<RemoteDbContext>();
        db.UserCredits.Add(new UserCredit { UserId = userId, CurrentCredits = 500 });
        db.SaveChanges();
    }

    [Fact]
    public async Task Flashcards_of_a_book_advance_by_themselves_with_the_chosen_masks_order_and_audio()
    {
        // The flashcard view model lives as long as the app: here it is made before this learner signs in.
        var vm = fx.Get<RenraVel.ViewModels.FlashcardViewModel>();
        var (userId, lbUid, _, _, page) = await TwoBooksAsync();
        Credits(userId);
        fx.Host.Run($"tap {AppFixture.NumberNear(page, "button \"Flashcard\"", "button")}");
        // The settings panel stays open while the cards load.
        page = fx.Page("FlashcardPage", p => p.Contains("/\n     2") && p.Contains("Card Order") && p.Contains("picker \"\": Greetings"));
        // All item kinds, one second for prompt and answer, audio as the prompt, newest first.
        fx.Host.Run($"pick {AppFixture.NumberNear(page, "Seconds", "picker")} 1");
        fx.Host.Run($"pick {int.Parse(AppFixture.NumberNear(page, "Seconds", "picker")) + 1} 1");
        fx.Host.Run($"toggle {AppFixture.NumberNear(page, "Audio", "checkbox")}");
        // A new order reloads the cards.
        fx.Host.Run($"pick {AppFixture.NumberNear(page, "Card Order", "picker")} Time(New to Old)");
        Assert.True(Eventually(() => !vm.IsBusy));
        // All item kinds, then start.
        page = fx.Host.Run($"tap {AppFixture.NumberNear(page, "button \"全部\"", "button")}");
        List<string> newestFirst;
        await using (var db = await fx.Get<IDbContextFactory<LocalDbContext>>().CreateDbContextAsync())
            newestFirst = db.LearningItems.Where(x => x.LBUid == lbUid).OrderByDescending(x => x.UpdatedAt).Select(x => x.LearningItemUid).ToList();
        fx.Host.Run($"tap {AppFixture.NumberNear(page, "button \"開始\"", "button")}");
        fx.Page("FlashcardPage", p => p.Contains("     1\n     /\n     3"));
        // They advance by themselves; after the last the settings panel opens again.
        fx.Page("FlashcardPage", p => p.Contains("Card Order") && p.Contains("     3\n     /\n     3"));
        Assert.Equal(((int)(FlashcardElement.Audio | FlashcardElement.Target), (int)FlashcardElement.Native, 1, 1),
            (AppSettings.PromptMask, AppSettings.AnswerMask, AppSettings.PromptSeconds, AppSettings.AnswerSeconds));
        // Each card is kept in the history, newest item first, and its word spoken by the server
        // (charged unless already cached).
        await using (var db = await fx.Get<IDbContextFactory<LocalDbContext>>().CreateDbContextAsync())
            Assert.Equal(newestFirst,
                db.FlashcardHistories.Where(x => x.UserId == userId).OrderBy(x => x.CreatedAt).Select(x => x.SourceId));
        using var scope = fx.Server.Services.CreateScope();
        Assert.Subset(new HashSet<int> { 4, 5, 6 }, scope.ServiceProvider.GetRequiredService<RemoteDbContext>().AiUsageLogs
            .Where(x => x.UserId == userId && x.Feature == "Tts").Select(x => x.CharCount).ToHashSet());

        // Stopped mid-run (no audio prompt now, the answer shown ten seconds), the cards start again from the first.
        page = fx.Page("FlashcardPage", p => p.Contains("Card Order"));
        fx.Host.Run($"toggle {AppFixture.NumberNear(page, "Audio", "checkbox")}");
        fx.Host.Run($"pick {int.Parse(AppFixture.NumberNear(page, "Seconds", "picker")) + 1} 10");
        page = fx.Page("FlashcardPage", p => p.Contains("     1\n     /\n     3"), $"tap {AppFixture.NumberNear(page, "button \"開始\"", "button")}");
        page = fx.Page("FlashcardPage", p => p.Contains("Card Order"), $"tap {AppFixture.NumberNear(page, "button \"停止\"", "button")}");
        page = fx.Page("FlashcardPage", p => p.Contains("     1\n     /\n     3") && !p.Contains("Card Order"), $"tap {AppFixture.NumberNear(page, "button \"開始\"", "button")}");
        // Next, tapped while the answer shows, keeps how long it showed.
        Assert.True(Eventually(() => vm.IsAnswerShown));
        Thread.Sleep(3000);
        page = fx.Page("FlashcardPage", p => p.Contains("     2\n     /\n     3"), $"tap {AppFixture.NumberNear(page, "button \"Next\"", "button")}");
        fx.Tap(page, "button \"停止\"");
        await using (var db = await fx.Get<IDbContextFactory<LocalDbContext>>().CreateDbContextAsync())
            Assert.InRange(db.FlashcardHistories.Where(x => x.UserId == userId).OrderByDescending(x => x.CreatedAt).First().AnswerMs ?? 0, 2500, 5000);
    }

    /// <summary>
    /// A command and the page after it without waiting for the UI thread to go quiet: the quiz
    /// clock ticks four times a second.
    /// </summary>
    private string Now(string line)
        => fx.Host.Ui.Invoke(() => fx.Host.Screen.ExecuteAsync(line)) ?? fx.Host.Ui.Invoke(() => Task.FromResult(fx.Host.Screen.Render()));

    private static string Within(Func<string> show, Func<string, bool> pred)
    {
        var end = DateTime.UtcNow.AddSeconds(20);
        var page = show();
        while (!pred(page) && DateTime.UtcNow < end) { Thread.Sleep(100); page = show(); }
        Assert.True(pred(page), "the page never got there:\n" + page);
        return page;
    }

    /// <summary>
    /// A learner with credits whose book "Greetings" holds a lesson's items (and <paramref name="more"/>),
    /// one new card a round: a review run is started from the book and its card graded Good.
    /// </summary>
    private async Task<string> ReviewOneCardAsync(params (string, string, LessonItemType)[] more)
    {
        var user = await _books.LearnerAsync();
        Credits(user.Id);
        var (lbUid, _, _) = await _books.BookWithItemsAsync(user.Id, "Greetings", more);
        var settings = fx.Get<RenraVel.Services.ISrsSettingLocalService>();
        var setting = (await settings.GetAsync(user.Id)).Item1;
        setting.MaxNewCardsPerRound = 1;
        await settings.UpsertAsync(setting);
        AppSettings.CurrentLearningBookUid = lbUid;
        var page = fx.Page("LearningItemPage", p => p.Contains("水を飲みます"), "go //LearningItemPage");
        Now($"tap {AppFixture.NumberNear(page, "button \"Quiz\"", "button")}");
        page = Within(() => Now("show"), p => p.Contains("(FlashcardQuizPage)") && p.Contains("Card 1 / 1"));
        Now($"tap {AppFixture.NumberNear(page, "button \"Flip\"", "button")}");
        page = Within(() => Now("show"), p => p.Contains("button \"Back\""));
        Now($"tap {int.Parse(AppFixture.NumberNear(page, "button \"コピー\"", "button")) + 3}");
        return user.Id;
    }

    [Fact]
    public async Task A_review_run_goes_on_from_the_flashcards_to_a_vocabulary_quiz_that_records_each_answer()
    {
        var userId = await ReviewOneCardAsync(("水", "water", LessonItemType.Word));

        // The quiz on the book's four items: the first answered wrongly, the others rightly.
        var page = Within(() => Now("show"), p => p.Contains("(QuizPage)") && p.Contains("Q 1 / 4") && p.Contains("Vocab Review"));
        string session;
        await using (var db = await fx.Get<IDbContextFactory<LocalDbContext>>().CreateDbContextAsync())
            session = db.QuizSessions.Where(x => x.UserId == userId).Single().SessionUid;
        var questions = await fx.Get<RenraVel.Services.IQuizService>().GetSessionQuestionsAsync(session);
        foreach (var (i, q) in questions.Index())
        {
            var right = HtmlHelper.ToPlain(q.Options.Single(o => o.Index == q.CorrectIndex).ContentHtml);
            var choice = i == 0 ? HtmlHelper.ToPlain(q.Options.First(o => o.Index != q.CorrectIndex).ContentHtml) : right;
            page = Within(() => Now("show"), p => p.Contains($"Q {i + 1} / 4") && p.Contains("\"Submit\" (disabled)"));
            Now($"tap {AppFixture.NumberNear(page, $"button \"{choice}\"", "button")}");
            page = Now($"tap {AppFixture.NumberNear(page, "button \"Submit\"", "button")}");
            page = Within(() => Now("show"), p => p.Contains(i == 0 ? "❌ Wrong • Grade: Again" : "✅ Correct"));
            Now($"tap {AppFixture.NumberNear(page, "button \"Next\"", "button")}");
        }
        Within(() => Now("show"), p => p.Contains("All done 🎉"));
        Now("answer OK");
        Within(() => Now("show"), p => p.Contains("(LearningItemPage)"));

        await using (var db = await fx.Get<IDbContextFactory<LocalDbContext>>().CreateDbContextAsync())
        {
            var uids = questions.Select(q => q.QuestionUid).ToList();
            Assert.Equal(new[] { false, true, true, true }, db.QuizAttempts.Where(a => uids.Contains(a.QuestionUid)).OrderBy(a => a.CreatedAt).Select(a => a.IsCorrect));
            // Each answer also schedules its item.
            Assert.Equal(FsrsGrade.Again, db.SrsStates.Single(s => s.UserId == userId && s.SourceId == questions[0].SourceId && s.SourceTable == "LearningItem").LastGrade);
        }
    }

    [Fact]
    public async Task A_word_that_two_items_share_is_never_also_offered_as_a_wrong_choice()
    {
        var user = await _books.LearnerAsync();
        var (lbUid, _, _) = await _books.BookWithItemsAsync(user.Id, "Thanks",
            ("ありがとう", "thanks", LessonItemType.Word), ("ありがとう", "many thanks", LessonItemType.Word), ("お茶", "tea", LessonItemType.Word));
        var items = await fx.Get<RenraVel.Services.ILearningItemLocalService>().GetListByUserBookAsync(lbUid, "en", CancellationToken.None);
        var quiz = fx.Get<RenraVel.Services.IQuizService>();
        var session = await quiz.CreateSessionFromVocabAsync(user.Id, items, "en", "LearningBook", [lbUid]);
        var questions = await quiz.GetSessionQuestionsAsync(session.SessionUid);
        Assert.NotEmpty(questions);
        Assert.All(questions, q => Assert.Equal(4, q.Options.Select(o => HtmlHelper.ToPlain(o.ContentHtml)).Distinct().Count()));
    }

    [Fact]
    public async Task The_srs_calendar_of_a_book_shows_the_day_a_graded_card_is_due_and_pages_by_month_and_year()
    {
        // One card graded Good in a review run (three items give no vocabulary quiz).
        var userId = await ReviewOneCardAsync();
        Within(() => Now("show"), p => p.Contains("All done 🎉"));
        Now("answer OK");
        var page = Within(() => Now("show"), p => p.Contains("(LearningItemPage)"));

        SrsState state;
        await using (var db = await fx.Get<IDbContextFactory<LocalDbContext>>().CreateDbContextAsync())
            state = db.SrsStates.Single(x => x.UserId == userId);
        // A day's cell: its number, then the total, the reviewed and the due counts ("(n)target;native;audio").
        static string Cell(string cal, DateTime day)
        {
            var lines = cal.Split('\n').Select(l => l.Trim()).ToList();
            var at = lines.FindIndex(lines.FindIndex(l => l == "1"), l => l == day.Day.ToString());
            return string.Join("|", lines.Skip(at + 1).TakeWhile(l => !l.EndsWith('.')));
        }
        var counts = "(1)" + string.Join(";", new[] { FlashcardElement.Target, FlashcardElement.Native, FlashcardElement.Audio }.Select(m => state.PromptMask == m ? 1 : 0));
        fx.Host.Run($"tap {AppFixture.NumberNear(page, "button \"📆\"", "button")}");
        var today = DateTime.UtcNow.Date;
        page = fx.Page("SrsCalendardPage", p => p.Contains($"{today:yyyy MMMM}") && p.Contains(counts));
        Assert.Equal("(1)|" + counts, Cell(page, today));
        if (state.DueAt.Value.Month == today.Month)
            Assert.Equal("(1)|" + counts, Cell(page, state.DueAt.Value.Date));

        // A month on, a year on (nothing due there), and back to today.
        page = fx.Host.Run($"tap {AppFixture.NumberNear(page, "button \"→\"", "button")}");
        Assert.Contains($"{today.AddMonths(1):yyyy MMMM}", page);
        page = fx.Page("SrsCalendardPage", p => p.Contains($"{today.AddMonths(1).AddYears(1):yyyy MMMM}"), $"tap {AppFixture.NumberNear(page, "button \"⮕\"", "button")}");
        Assert.DoesNotContain("(1)", page);
        fx.Page("SrsCalendardPage", p => p.Contains($"{today:yyyy MMMM}") && p.Contains(counts), $"tap {AppFixture.NumberNear(page, "button \"T\"", "button")}");
    }

    [Fact]
    public async Task Review_progress_pulled_from_the_server_updates_the_card_graded_here()
    {
        var userId = await ReviewOneCardAsync();
        Within(() => Now("show"), p => p.Contains("All done 🎉"));
        Now("answer OK");
        var card = await fx.LocalAsync(db => db.SrsStates.SingleAsync(x => x.UserId == userId));
        // The upload runs at most once a minute (Until waits 30 s).
        Func<Task<SrsState>> uploaded = async () =>
        {
            await fx.Get<RenraVel.Services.Sync.IUploadSyncService>().TryKickAsync();
            return await fx.ServerAsync(db => db.SrsStates.AsNoTracking().SingleOrDefaultAsync(x => x.UserId == userId && x.SourceId == card.SourceId));
        };
        Assert.NotNull(await AppFixture.Until(uploaded, s => s != null) ?? await AppFixture.Until(uploaded, s => s != null));

        // Another device reviews the card later: the server's row (its own key) gets another due time.
        var server = await fx.ServerAsync(async db =>
        {
            var row = await db.SrsStates.SingleAsync(x => x.UserId == userId && x.SourceId == card.SourceId);
            (row.LastReviewedAt, row.DueAt, row.Reps, row.UpdatedAt) = (row.LastReviewedAt.Value.AddHours(1), row.DueAt.Value.AddDays(10), row.Reps + 1, DateTime.UtcNow);
            await db.SaveChangesAsync();
            return row;
        });
        using (var scope = fx.Services.CreateScope())
            await scope.ServiceProvider.GetRequiredService<RenraVel.Services.Sync.ISrsStateSyncService>().SyncFromRemoteAsync(userId);

        // The card's row here, under its own key, holds the server's values.
        var local = await fx.LocalAsync(db => db.SrsStates.SingleAsync(x => x.SrsUid == card.SrsUid));
        Assert.Equal((server.LastReviewedAt, server.DueAt, server.Reps), (local.LastReviewedAt, local.DueAt, local.Reps));
    }
}
