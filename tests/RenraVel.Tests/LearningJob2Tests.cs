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

    private string Page(string route, Func<string, bool> more = null, string first = null)
        => fx.WaitFor(p => p.Contains($"({route})") && (more == null || more(p)), TimeSpan.FromSeconds(20), first);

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
        return (user.Id, lbUid, favUid, items, Page("LearningItemPage", p => p.Contains("水を飲みます"), "go //LearningItemPage"));
    }

    [Fact]
    public async Task An_item_is_added_from_its_lesson_page_to_another_book_and_removed_again()
    {
        var (userId, _, favUid, items, page) = await TwoBooksAsync();
        // The lesson button names the lesson of the selected item and opens it.
        fx.Host.Run($"item {AppFixture.NumberNear(page, "] list", "list")} 3");
        page = Page("LearningItemPage", p => p.Contains("button \"Lesson Greetings\""));
        fx.Host.Run($"tap {AppFixture.NumberNear(page, "button \"Lesson Greetings\"", "button")}");
        page = Page("LessonItemPage", p => p.Contains("水を飲みます") && p.Contains("menu [♡ Favourites | ♥ Greetings]"));

        fx.Host.Run($"menu {AppFixture.NumberNear(page, "menu [♡ Favourites", "menu")} 1");
        page = Page("LessonItemPage", p => p.Contains("menu [♥ Favourites | ♥ Greetings]"));
        var sentence = items[2].SourceId;
        Assert.True(Eventually(() => ServerItems(userId).Any(x => x.LBUid == favUid && x.SourceId == sentence && !x.IsArchived)));

        // Removing it archives it in that book, here and on the server.
        fx.Host.Run($"menu {AppFixture.NumberNear(page, "menu [♥ Favourites", "menu")} 1");
        Page("LessonItemPage", p => p.Contains("menu [♡ Favourites | ♥ Greetings]"));
        Assert.True(Eventually(() => ServerItems(userId).Single(x => x.LBUid == favUid).IsArchived));
        Assert.Equal(3, ServerItems(userId).Count(x => x.LBUid != favUid && !x.IsArchived));
    }

    [Fact]
    public async Task Book_items_are_played_moved_to_another_book_and_archived_here_and_on_the_server()
    {
        var (userId, lbUid, favUid, items, page) = await TwoBooksAsync();
        using (var scope = fx.Server.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<RemoteDbContext>();
            db.UserCredits.Add(new UserCredit { UserId = userId, CurrentCredits = 500 });
            await db.SaveChangesAsync();
        }
        // Play all speaks each item and its translation through the server (charged) and stops after the last one.
        page = fx.Host.Run($"tap {AppFixture.NumberNear(page, "button \"▶️\"", "button")}");
        Assert.Contains("button \"⏸️\"", page);
        Page("LearningItemPage", p => p.Contains("button \"▶️\"") && p.Contains("button \"Lesson Greetings\""));
        using (var scope = fx.Server.Services.CreateScope())
            Assert.Equal(new[] { "おはよう", "good morning", "ありがとう", "thank you", "水を飲みます", "I drink water" }.Select(t => t.Length).Order(),
                scope.ServiceProvider.GetRequiredService<RemoteDbContext>().AiUsageLogs.Where(x => x.UserId == userId && x.Feature == "Tts").Select(x => x.CharCount).Order());

        // The first item goes to Favourites and out of this book; the second is archived.
        var first = int.Parse(AppFixture.NumberNear(page, "] list", "menu"));
        fx.Host.Run($"menu {first} 1");
        page = Page("LearningItemPage", p => p.Contains("menu [♥ Favourites | ♥ Greetings]"));
        fx.Host.Run($"menu {first} 2");
        fx.Host.Run($"menu {first + 1} 2");
        page = Page("LearningItemPage", p => p.Contains("menu [♥ Favourites | ♡ Greetings]") && p.Contains("menu [♡ Favourites | ♡ Greetings]"));
        Assert.True(Eventually(() => ServerItems(userId).Count(x => x.LBUid == lbUid && x.IsArchived) == 2));
        var server = ServerItems(userId);
        Assert.Equal(items[0].SourceId, server.Single(x => x.LBUid == favUid && !x.IsArchived).SourceId);
        Assert.Equal(items[2].SourceId, server.Single(x => x.LBUid == lbUid && !x.IsArchived).SourceId);

        // Favourites shows the moved item; Greetings keeps only the third.
        fx.WaitFor(p => p.Contains("(LogViewerPage)"), TimeSpan.FromSeconds(20), "go LogViewerPage");
        AppSettings.CurrentLearningBookUid = favUid;
        page = Page("LearningItemPage", p => p.Contains("   Favourites") && p.Contains("list (1 items)"), "go //LearningItemPage");
        Assert.Contains("おはよう", page);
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
        var (userId, lbUid, _, items, page) = await TwoBooksAsync();
        Credits(userId);
        fx.Host.Run($"tap {AppFixture.NumberNear(page, "button \"Flashcard\"", "button")}");
        page = Page("FlashcardPage", p => p.Contains("/\n     2"));
        // The ⚙️ button opens the settings panel.
        fx.Host.Run($"tap {AppFixture.NumberNear(page, "button \"⚙️\"", "button")}");
        page = Page("FlashcardPage", p => p.Contains("Card Order") && p.Contains("picker \"\": Greetings"));
        // All item kinds, one second for prompt and answer, audio as the prompt, newest first.
        fx.Host.Run($"pick {AppFixture.NumberNear(page, "Seconds", "picker")} 1");
        fx.Host.Run($"pick {int.Parse(AppFixture.NumberNear(page, "Seconds", "picker")) + 1} 1");
        fx.Host.Run($"toggle {AppFixture.NumberNear(page, "Audio", "checkbox")}");
        // A new order reloads the cards (and closes the panel).
        fx.Host.Run($"pick {AppFixture.NumberNear(page, "Card Order", "picker")} Time(New to Old)");
        page = Page("FlashcardPage", p => !p.Contains("Card Order"));
        // All item kinds (this closes the panel), then start.
        page = fx.Host.Run($"tap {AppFixture.NumberNear(page, "button \"全部\"", "button")}");
        fx.Host.Run($"tap {AppFixture.NumberNear(page, "button \"開始\"", "button")}");
        Page("FlashcardPage", p => p.Contains("     1\n     /\n     3"));
        // They advance by themselves; after the last the settings panel opens again.
        Page("FlashcardPage", p => p.Contains("Card Order") && p.Contains("     3\n     /\n     3"));
        Assert.Equal(((int)(FlashcardElement.Audio | FlashcardElement.Target), (int)FlashcardElement.Native, 1, 1),
            (AppSettings.PromptMask, AppSettings.AnswerMask, AppSettings.PromptSeconds, AppSettings.AnswerSeconds));
        // Each card is kept in the history, newest item first, and its word spoken by the server.
        await using (var db = await fx.Get<IDbContextFactory<LocalDbContext>>().CreateDbContextAsync())
            Assert.Equal(items.Select(x => x.LearningItemUid).Reverse(),
                db.FlashcardHistories.Where(x => x.UserId == userId).OrderBy(x => x.CreatedAt).Select(x => x.SourceId));
        using var scope = fx.Server.Services.CreateScope();
        Assert.Equal(new[] { 4, 5, 6 }, scope.ServiceProvider.GetRequiredService<RemoteDbContext>().AiUsageLogs
            .Where(x => x.UserId == userId && x.Feature == "Tts").Select(x => x.CharCount).Order());
    }
}
