/*
 * Checks that the languages a user picks on the language pages are stored on the device, uploaded,
 * and restored on another device at sign-in. Each test drives the app's pages through the fixture,
 * which taps labels and waits for page text. The first test follows a new guest through the app
 * language, learning language and translation language lists. It then syncs until the server holds
 * the learning and translation rows. The second test seeds those rows on the server and signs in,
 * then waits for them in the local repository.
 */
using Microsoft.Extensions.DependencyInjection;
using RenraVel.Helpers;
using RenraVel.Models;
using Zalrator.Data;

namespace RenraVel.Tests;

/// <summary>The language setup on its pages: app language, languages to learn, translation languages.</summary>
[Collection("app")]
public sealed class LanguageJobTests(AppFixture fx)
{
    [Fact]
    public async Task A_new_user_picks_the_app_language_a_language_to_learn_and_a_translation_language()
    {
        // A new guest on a first start goes on as a guest: the library sends them to the app
        // language list, and what the list loaded is what the page shows.
        fx.Tap(await fx.FirstStartAsync(), "訪客");
        // Taken right after the guest starts, so the server query at the end counts only this
        // user's rows.
        var guest = UserSession.Instance.UserId;
        var languages = fx.Get<AppLanguageListViewModel>().AvailableLanguages;
        // Waits until the view model has loaded at least one language, so the page is read only
        // after its list is filled.
        await AppFixture.Until(() => Task.FromResult(languages.Count), n => n > 0);
        var page = fx.Page("AppLanguageListPage", p => p.Contains("zh-TW"));
        fx.Tap(page, "英文");

        // The lists are now named in the chosen language.
        page = fx.WaitFor(p => p.Contains("(TargetLanguageListPage)") && p.Contains("Korean"), TimeSpan.FromSeconds(20));
        Assert.Equal("en", AppSettings.AppLanguage);
        fx.Tap(page, "Korean");
        page = fx.WaitFor(p => p.Contains("list (1 items)"), TimeSpan.FromSeconds(20));
        fx.Tap(page, "Korean");   // in "my languages" now: choose it

        page = fx.WaitFor(p => p.Contains("(NativeLanguageListPage)") && p.Contains("English"), TimeSpan.FromSeconds(20));
        fx.Tap(page, "English");
        // As with Korean, the first tap adds English to the list and the second tap chooses it.
        page = fx.WaitFor(p => p.Contains("list (1 items)"), TimeSpan.FromSeconds(20));
        fx.Tap(page, "English");

        fx.WaitFor(p => p.Contains("(LessonPage)"), TimeSpan.FromSeconds(20));
        Assert.Equal("ko", AppSettings.LangTarget);
        // Stored locally, queued and uploaded: the server has both rows of this user.
        var end = DateTime.UtcNow.AddSeconds(20);
        int rows;
        // Each pass runs a full sync from the app and then counts this guest's matching server
        // rows. It stops at two rows or after 20 seconds, so the assert below fails if the upload
        // never arrived.
        do
        {
            using (var app = fx.Services.CreateScope())
                await app.ServiceProvider.GetRequiredService<RenraVel.Services.Sync.ISyncService>().SyncAllAsync();
            using var scope = fx.Server.Services.CreateScope();
            rows = scope.ServiceProvider.GetRequiredService<RemoteDbContext>().UserLanguages
                .Count(x => x.UserId == guest && ((x.Language == "ko" && x.IsTarget) || (x.Language == "en" && x.IsNative)));
        } while (rows < 2 && DateTime.UtcNow < end);
        Assert.Equal(2, rows);
    }

    [Fact]
    public async Task A_users_languages_come_back_when_they_sign_in_on_a_device_without_them()
    {
        var email = AppFixture.NewEmail();
        var user = await fx.AccountAsync(email, "secret12");
        // Written straight to the server database, so the device can only get these rows by
        // downloading them at sign-in.
        using (var scope = fx.Server.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<RemoteDbContext>();
            db.UserLanguages.Add(new() { UserId = user.Id, Language = "ja", IsTarget = true, UpdatedAt = DateTime.UtcNow });
            db.UserLanguages.Add(new() { UserId = user.Id, Language = "en", IsNative = true, UpdatedAt = DateTime.UtcNow });
            await db.SaveChangesAsync();
        }

        var page = fx.WaitFor(p => p.Contains("(LoginPage)"), TimeSpan.FromSeconds(20), "go LoginPage");
        // The email and password entries are found by the label shown next to them on the login
        // page.
        fx.Host.Run($"type {AppFixture.NumberNear(page, "\"電子郵箱\"", "entry")} {email}");
        fx.Host.Run($"type {AppFixture.NumberNear(page, "\"密碼\"", "entry")} secret12");
        fx.Tap(page, "button \"登入\"");
        fx.WaitFor(p => p.Contains("(LessonPage)"), TimeSpan.FromSeconds(30));

        var repo = fx.Get<Zalrator.Domain.Interfaces.IUserLanguageRepository>();
        var end = DateTime.UtcNow.AddSeconds(20);
        while ((await repo.GetAllAsync(user.Id)).Count < 2 && DateTime.UtcNow < end) await Task.Delay(200);
        Assert.Equal(["ja"], (await repo.GetMyTargetsAsync(user.Id)).Select(x => x.Language));
        Assert.Equal(["en"], (await repo.GetMyNativesAsync(user.Id)).Select(x => x.Language));
    }
}
