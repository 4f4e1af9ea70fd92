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
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);

    /// <summary>A new guest who learns Japanese from English, as the language pages leave it.</summary>
    private async Task<string> NewUserAsync()
    {
        var userId = (await fx.Get<AuthApiClient>().AutoRegisterAsync("A", default)).Data.UserId;
        AppSettings.AppLanguage = "en";
        AppSettings.LangTarget = "ja";
        AppSettings.LangNative = "en";
        var langs = fx.Get<IUserLanguageRepository>();
        await langs.UpsertLocalAsync(new UserLanguage { UserId = userId, Language = "ja", IsTarget = true });
        await langs.UpsertLocalAsync(new UserLanguage { UserId = userId, Language = "en", IsNative = true });
        return userId;
    }

    private static string Uid() => Guid.NewGuid().ToString();

    private static Lesson NewLesson(string uid, string title, LessonType type = LessonType.Dialogue, string courseUid = null, string ownerId = null) => new()
    {
        LessonUid = uid, LessonTitle = title, LessonType = type, CourseUid = courseUid, OwnerId = ownerId, CreatedBy = ownerId,
        Level = "A1", LangTarget = "ja", Visibility = VisibilityLevel.Public, CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow,
    };

    private async Task OnServerAsync(Func<RemoteDbContext, Task> work)
    {
        using var scope = fx.Server.Services.CreateScope();
        await work(scope.ServiceProvider.GetRequiredService<RemoteDbContext>());
    }

    private async Task<T> ServerAsync<T>(Func<RemoteDbContext, Task<T>> read)
    {
        using var scope = fx.Server.Services.CreateScope();
        return await read(scope.ServiceProvider.GetRequiredService<RemoteDbContext>());
    }

    private async Task<T> LocalAsync<T>(Func<LocalDbContext, Task<T>> read)
    {
        await using var db = await fx.Get<IDbContextFactory<LocalDbContext>>().CreateDbContextAsync();
        return await read(db);
    }

    private static async Task<T> Until<T>(Func<Task<T>> read, Func<T, bool> done)
    {
        var end = DateTime.UtcNow + Wait;
        T value;
        while (!done(value = await read()) && DateTime.UtcNow < end) await Task.Delay(250);
        return value;
    }

    /// <summary>The number of the list on the page (the lesson grid or the course's list).</summary>
    private static string List(string page) => AppFixture.NumberNear(page, "] list", "list");

    private static int ItemNo(string page, string title)
    {
        var items = page[page.IndexOf("] list", StringComparison.Ordinal)..].Split('\n');
        var no = 0;
        foreach (var line in items)
        {
            if (System.Text.RegularExpressions.Regex.IsMatch(line.Trim(), @"^\d+\.$")) no++;
            if (line.Trim() == title) return no;
        }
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
            db.Lessons.Add(NewLesson(Uid(), published, ownerId: "P000000001"));
            await db.SaveChangesAsync();
        });

        var page = fx.WaitFor(p => p.Contains("(LessonPage) //official") && p.Contains(official), Wait, "go //official");
        Assert.DoesNotContain(published, page);
        page = fx.WaitFor(p => p.Contains("(LessonPage) //published") && p.Contains(published), Wait, "go //published");
        Assert.DoesNotContain(official, page);

        // A keyword that no lesson has: nothing listed, and the hint shows.
        page = fx.Host.Run($"type {AppFixture.NumberNear(page, "請輸入關鍵字", "entry")} zzz-none");
        page = fx.WaitFor(p => p.Contains("list (0 items)") && p.Contains("請按右上方"), Wait, $"tap {AppFixture.NumberNear(page, "請輸入關鍵字", "button")}");
        page = fx.Host.Run($"type {AppFixture.NumberNear(page, "請輸入關鍵字", "entry")} {published[..9]}");
        page = fx.WaitFor(p => p.Contains(published), Wait, $"tap {AppFixture.NumberNear(page, "請輸入關鍵字", "button")}");

        fx.Host.Run($"item {List(page)} {ItemNo(page, published)}");
        fx.WaitFor(p => p.Contains($"== {published} (LessonItemPage)"), Wait);
    }
}
