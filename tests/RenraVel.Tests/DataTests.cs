/*
 * Builds an empty SQLite file per test, migrates it, then checks lesson storage, cascade delete,
 * the SRS calendar's per-day counts, and the migrations host's console output.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Zalrator.Application.Services;
using Zalrator.Data;
using Zalrator.Data.Local;
using Zalrator.Domain.Entities;

namespace RenraVel.Tests;

/// <summary>The local SQLite store: migrations of 007 on an empty file, then 002's repositories over it.</summary>
public sealed class DataTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own directory and database
    /// file.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("renravel-data-").FullName;

    /// <summary>
    /// Pooling=False closes the SQLite connections on dispose, so Dispose can delete the file.
    /// </summary>
    private DbContextOptions<LocalDbContext> Options() => new DbContextOptionsBuilder<LocalDbContext>()
        .UseSqlite($"Data Source={Path.Combine(_dir, "local.db3")};Pooling=False",
            x => x.MigrationsAssembly("Zalrator.Migrations.Sqlite"))
        .Options;

    private async Task<LocalDbContext> MigratedAsync()
    {
        var db = new LocalDbContext(Options());
        await db.Database.MigrateAsync();
        return db;
    }

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    [Fact]
    public async Task Migrating_an_empty_file_gives_a_store_that_keeps_a_lesson_with_its_items()
    {
        await using (var db = await MigratedAsync())
        {
            // No pending migrations and no model changes mean the migrations cover the current
            // model.
            Assert.Empty(await db.Database.GetPendingMigrationsAsync());
            Assert.False(db.Database.HasPendingModelChanges());

            var lesson = new Lesson { LessonTitle = "At the station", LangTarget = "ja", Level = "N5", Memo = null };
            lesson.Items.Add(new LessonItem { OrderNo = 1, TargetChunks = "駅はどこですか", Native = "Where is the station?", ItemType = LessonItemType.Sentence });
            lesson.Items.Add(new LessonItem { OrderNo = 2, TargetChunks = "駅", Native = "station", ItemType = LessonItemType.Word });
            db.Lessons.Add(lesson);
            await db.SaveChangesAsync();
        }

        // A fresh context reads from the file rather than from the first context's tracked
        // entities.
        await using var read = new LocalDbContext(Options());
        var stored = await read.Lessons.Include(l => l.Items).SingleAsync();
        Assert.Equal("At the station", stored.LessonTitle);
        Assert.Equal(["駅はどこですか", "駅"], stored.Items.OrderBy(i => i.OrderNo).Select(i => i.TargetChunks));
        // The items were only added through the navigation, so this checks that saving filled in
        // their foreign key.
        Assert.All(stored.Items, i => Assert.Equal(stored.LessonUid, i.LessonUid));
    }

    [Fact]
    public async Task Deleting_a_lesson_removes_its_items()
    {
        await using var db = await MigratedAsync();
        var lesson = new Lesson { LessonTitle = "t", Level = "A1" };
        lesson.Items.Add(new LessonItem { OrderNo = 1 });
        db.Lessons.Add(lesson);
        await db.SaveChangesAsync();

        db.Lessons.Remove(lesson);
        await db.SaveChangesAsync();
        // Only the lesson was removed; its item must go with it.
        Assert.Equal(0, await db.LessonItems.CountAsync());
    }

    [Fact]
    public async Task The_calendar_counts_due_and_reviewed_cards_of_one_learning_book_per_day()
    {
        await using (var db = await MigratedAsync())
        {
            db.LearningBooks.AddRange(new LearningBook { LBUid = "book-1", UserId = "u1", Title = "Mine" },
                                      new LearningBook { LBUid = "book-2", UserId = "u1", Title = "Other" });
            db.LearningItems.AddRange(new LearningItem { LearningItemUid = "li-1", LBUid = "book-1", UserId = "u1" },
                                      new LearningItem { LearningItemUid = "li-2", LBUid = "book-2", UserId = "u1" });
            // Builds a review-state row for one learning item, using the item as both source and
            // root, with the given prompt side and times.
            SrsState Card(string root, FlashcardElement prompt, DateTime? due, DateTime? reviewed) => new()
            {
                SrsUid = Guid.NewGuid().ToString(), UserId = "u1", SourceTable = "LearningItem", SourceId = root,
                SourceRootId = root, PromptMask = prompt, DueAt = due, LastReviewedAt = reviewed, FsrsState = "Review",
            };
            // Of these four cards, only the first two count for book-1 in December: the audio card
            // falls after the range and the last card belongs to book-2.
            db.SrsStates.AddRange(
                Card("li-1", FlashcardElement.Target, new DateTime(2026, 12, 5, 9, 0, 0), new DateTime(2026, 12, 1, 8, 0, 0)),
                Card("li-1", FlashcardElement.Native, new DateTime(2026, 12, 5, 20, 0, 0), null),
                Card("li-1", FlashcardElement.Audio, new DateTime(2027, 1, 2), null),   // next month
                Card("li-2", FlashcardElement.Target, new DateTime(2026, 12, 5), null)); // another book
            await db.SaveChangesAsync();
        }

        // This is a separate provider over the same file; it needs no migrations assembly because
        // the schema already exists.
        var services = new ServiceCollection().AddDbContextFactory<LocalDbContext>(o => o
            .UseSqlite($"Data Source={Path.Combine(_dir, "local.db3")};Pooling=False")).BuildServiceProvider();
        var calendar = new SrsCalendarService(new SrsCalendarLocalRepository(services.GetRequiredService<IDbContextFactory<LocalDbContext>>()));

        var days = await calendar.GetByLearningBookAsync("u1", "book-1", new DateTime(2026, 12, 1), new DateTime(2027, 1, 1));

        // Only days that have a count appear: Dec 1 for the review and Dec 5 for the due cards.
        Assert.Equal([new DateTime(2026, 12, 1), new DateTime(2026, 12, 5)], days.Select(d => d.Date));
        Assert.Equal((1, 0, 0), (days[0].LastTargetCount, days[0].DueTargetCount, days[0].DueNativeCount));
        // Both cards due on Dec 5 count on that day whatever their hour; the audio count is 0
        // because that card is due in January.
        Assert.Equal((1, 1, 0), (days[1].DueTargetCount, days[1].DueNativeCount, days[1].DueAudioCount));
    }

    [Fact]
    public void The_migrations_host_prints_its_provider_and_file()
    {
        var output = new StringWriter();
        var console = Console.Out;
        // Restoring the console in finally keeps a throwing Main from leaving output redirected
        // for later tests.
        Console.SetOut(output);
        try { Zalrator.Migrations.SqlServer.Program.Main([]); }
        finally { Console.SetOut(console); }

        Assert.Contains("Database Provider: Microsoft.EntityFrameworkCore.Sqlite", output.ToString());
        Assert.Matches(@"file: .*ECKODB\.db3", output.ToString());
    }
}
