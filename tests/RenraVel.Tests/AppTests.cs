/*
 * Runs the whole app in the headless host against the server. The tests cover the first start, a
 * persisted setting, and how BaseApiClient reads the server's three reply shapes. They also cover
 * guest registration, login, token refresh, and roles read from the access token. Further tests
 * check the offline sync queue, retrying a call after its access token is refused, and the credit
 * balance endpoint's ownership check. Server state is set up and read through scopes of
 * fx.Server.Services or fx.ServerAsync, and device state through fx.Services or fx.LocalAsync.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using RenraVel.Helpers;
using RenraVel.Models;
using RenraVel.Services.Api;
using RenraVel.Services.LocalServices;
using RenraVel.Services.Sync;
using Zalrator.Contracts.Shared;
using Zalrator.Data;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using Zalrator.Identity;

namespace RenraVel.Tests;

/// <summary>The app from its start, through the headless host, against the server stand-in.</summary>
[Collection("app")]
public sealed class AppTests(AppFixture fx)
{
    private static string NewEmail() => $"u{Guid.NewGuid():N}"[..12] + "@example.com";

    [Fact]
    public async Task A_first_start_goes_from_BootstrapPage_to_registering_a_new_guest()
    {
        // The start must pass through BootstrapPage first and end on RegisterPage.
        Assert.Equal("BootstrapPage", fx.StartPages.First());
        Assert.Equal("RegisterPage", fx.StartPages.Last());

        // The guest was created on the server and kept as this device's guest id.
        Assert.NotNull(fx.StartGuest);
        // The guest made at start has no e-mail, which is what makes it a guest.
        Assert.Null(fx.StartGuest.Email);
        await Task.CompletedTask;
    }

    [Fact]
    public void A_setting_changed_on_the_settings_page_shows_and_is_kept()
    {
        var page = fx.Host.Run("go SettingPage");
        var n = AppFixture.NumberNear(page, "影片課程採用雙窗格模式", "switch");
        // What the switch shows (the page's view model lives for the app; another user may have changed the setting).
        var before = page.Contains($"[{n}] switch on");

        page = fx.Host.Run($"toggle {n}");
        fx.Host.Run("back");

        // This is checked on the dump the toggle returned, before going back. The switch must show
        // the opposite state, for example off when it was on.
        Assert.Contains($"[{n}] switch {(before ? "off" : "on")}", page);
        Assert.Equal(!before, AppSettings.TwoPanesMode);
        // The setting is also written to preferences.json in the app's data folder, so it outlasts
        // the process.
        Assert.Contains("TwoPanesMode", File.ReadAllText(Path.Combine(fx.DataDir, "preferences.json")));
    }

    [Fact]
    public async Task BaseApiClient_reads_a_bare_reply_an_envelope_and_an_error_body()
    {
        var api = fx.Get<IBaseApiClient>();
        var device = new DeviceDto("test", "test", "linux", "1");

        // The auto-register route answers with the AuthResponse unwrapped, and the client must
        // still give Success and Data.
        var bare = await api.PostAsync<AuthResponse>("api/auth/auto-register", new AutoRegisterDto("A", device));
        Assert.True(bare.Success);
        Assert.False(string.IsNullOrEmpty(bare.Data.AccessToken));

        var email = NewEmail();
        // Register answers inside an envelope, which the client unwraps to RegisterResult. Its
        // Action marks a guest's first registration, and its auth carries the same user id.
        var envelope = await api.PostAsync<RegisterResult>("api/auth/register", new RegisterDto { Email = email, UserId = bare.Data.UserId, Password = "secret12" });
        Assert.True(envelope.Success);
        Assert.Equal(("first-register", bare.Data.UserId), (envelope.Data.Action, envelope.Data.auth.UserId));

        // The same e-mail again, with an empty user id, gives an error body. Its code and message
        // must reach the failed result as sent.
        var error = await api.PostAsync<RegisterResult>("api/auth/register", new RegisterDto { Email = email, UserId = "", Password = "secret12" });
        Assert.False(error.Success);
        Assert.Equal(("Conflict", "This e-mail is already registered."), (error.Code, error.Message));
    }

    [Fact]
    public async Task A_guest_registers_logs_in_by_email_and_refreshes_and_a_wrong_password_is_refused()
    {
        var auth = fx.Get<AuthApiClient>();
        var guest = await auth.AutoRegisterAsync("A", default);
        Assert.True(UserSession.Instance.IsGuest);

        var email = NewEmail();
        var registered = await auth.RegisterAsync(new RegisterDto { Email = email, UserId = guest.Data.UserId, Password = "secret12" });
        Assert.True(registered.Success && registered.Data.Success);
        // Registering keeps the guest's user id. The session now carries the e-mail and is no
        // longer a guest.
        Assert.Equal((guest.Data.UserId, email, false), (UserSession.Instance.UserId, UserSession.Instance.Email, UserSession.Instance.IsGuest));

        var wrong = await auth.LoginByEmailAsync(new LoginByEmailDto { Email = email, Password = "not-it" }, default);
        Assert.False(wrong.Success);
        Assert.Equal("Invalid e-mail or password.", wrong.Message);

        var login = await auth.LoginByEmailAsync(new LoginByEmailDto { Email = email, Password = "secret12" }, default);
        Assert.True(login.Success);
        // The login's refresh token is redeemed, and the refreshed status is Pending.
        var status = await fx.Get<AuthSessionManager>().TryRefreshOnlineAsync(login.Data.RefreshToken);
        Assert.Equal(AccountStatus.Pending, status);   // registered, e-mail not confirmed yet
        Assert.NotEqual(login.Data.RefreshToken, UserSession.Instance.RefreshToken);   // the refreshed pair is in use
    }

    [Fact]
    public async Task UserSession_takes_the_user_id_and_roles_from_the_access_token()
    {
        var email = NewEmail();
        string userId;
        using (var scope = fx.Server.Services.CreateScope())
        {
            // An administrator, made by the server's own account store.
            var users = scope.ServiceProvider.GetRequiredService<UserManager<AppUser>>();
            var roles = scope.ServiceProvider.GetRequiredService<RoleManager<AppRole>>();
            // The role may already exist from an earlier test in the collection, so it is created
            // only when missing.
            if (!await roles.RoleExistsAsync("Admin"))
                await roles.CreateAsync(new AppRole { Name = "Admin" });
            var admin = ZalratorApi.AccountRoutes.NewUser("A");
            admin.Email = email;
            await users.CreateAsync(admin, "secret12");
            await users.AddToRoleAsync(admin, "Admin");
            userId = admin.Id;
        }

        var login = await fx.Get<AuthApiClient>().LoginByEmailAsync(new LoginByEmailDto { Email = email, Password = "secret12" }, default);

        Assert.True(login.Success);
        var session = UserSession.Instance;
        // Admin comes from the role in the access token. The user is not an editor, and not a
        // guest because the account has an e-mail.
        Assert.Equal((userId, email, true, false, false), (session.UserId, session.Email, session.IsAdmin, session.IsEditor, session.IsGuest));
    }

    [Fact]
    public async Task An_upload_that_failed_stays_queued_and_is_sent_on_the_next_sync()
    {
        var guest = await fx.Get<AuthApiClient>().AutoRegisterAsync("A", default);
        // The language's queue key is the user id and the language code joined by "|".
        var key = guest.Data.UserId + "|ja";
        // The guest's own lesson with one line, on the server and on this device.
        string me = guest.Data.UserId, lessonUid = Guid.NewGuid().ToString(), itemUid = Guid.NewGuid().ToString();
        // Builds a new instance on each call, since one entity object cannot be tracked by two
        // DbContexts. The server and the device each get their own copy of the same uids.
        Lesson Own() => new() { LessonUid = lessonUid, LessonTitle = "Offline", Level = "A1", LangTarget = "ja", OwnerId = me, CreatedBy = me,
            Items = { new LessonItem { LessonItemUid = itemUid, LessonUid = lessonUid, TargetChunks = "駅", ItemType = LessonItemType.Word, OrderNo = 1, Level = "A1" } } };
        await fx.ServerAsync(db => { db.Lessons.Add(Own()); return db.SaveChangesAsync(); });
        await fx.LocalAsync(db => { db.Lessons.Add(Own()); return db.SaveChangesAsync(); });
        using var scope = fx.Services.CreateScope();
        var queue = scope.ServiceProvider.GetRequiredService<ISyncQueueRepository>();
        var sync = scope.ServiceProvider.GetRequiredService<ISyncService>();

        // The server is stopped before any change, so every upload fails. The finally restarts it
        // even when an assertion fails, so later tests in the collection still have a server.
        await fx.StopServerAsync();
        try
        {
            await scope.ServiceProvider.GetRequiredService<IUserLanguageRepository>()
                .UpsertAsync(new UserLanguage { UserId = guest.Data.UserId, Language = "ja", IsTarget = true });
            // The line's own chunks and translation saved, then the lesson deleted, as the pages call them.
            await scope.ServiceProvider.GetRequiredService<ILessonItemLocalService>().UpdateChunksAsync(true, me, lessonUid, itemUid, "en", "駅", "station", "station");
            await scope.ServiceProvider.GetRequiredService<ILessonLocalService>().DeleteAsync(me, lessonUid);
            // A sync with no server must leave all three changes queued. The language is queued
            // under its key, the line's overrides under the item uid, and the delete under the
            // lesson uid.
            await sync.SyncAllAsync();
            var queued = await queue.PeekAllAsync();
            Assert.Contains(queued, q => q.EntityKey == key);
            Assert.Contains(queued, q => q.ActionType == "SetOverrides" && q.EntityKey == itemUid);
            Assert.Contains(queued, q => q.ActionType == "Delete" && q.EntityKey == lessonUid);
        }
        finally { await fx.StartServerAsync(); }

        // With the server back, the same sync must send and dequeue all three.
        await sync.SyncAllAsync();

        Assert.DoesNotContain(await queue.PeekAllAsync(), q => q.EntityKey == key || q.EntityKey == itemUid || q.EntityKey == lessonUid);
        using var server = fx.Server.Services.CreateScope();
        Assert.True(await server.ServiceProvider.GetRequiredService<RemoteDbContext>().UserLanguages
            .AnyAsync(x => x.UserId == guest.Data.UserId && x.Language == "ja" && x.IsTarget));
        // The delete reaches the server as IsToDelete on the lesson row, not as a removed row. The
        // override row holds the translation saved offline.
        Assert.True(await fx.ServerAsync(db => db.Lessons.AnyAsync(x => x.LessonUid == lessonUid && x.IsToDelete)));
        Assert.Equal("station", await fx.ServerAsync(db => db.UserNativeOverrides.Where(x => x.UserId == me && x.LessonItemUid == itemUid).Select(x => x.Native).SingleAsync()));
    }

    [Fact]
    public async Task A_call_refused_for_an_expired_access_token_is_refreshed_stored_and_sent_again()
    {
        var auth = fx.Get<AuthApiClient>();
        var guest = await auth.AutoRegisterAsync("A", default);
        var session = UserSession.Instance;
        // The access token no longer passes (its signature is broken); the refresh token is good.
        await session.SetTokens(guest.Data.AccessToken[..^4] + "AAAA", guest.Data.RefreshToken, "", guest.Data.AccessTokenExpiresAt);

        var changes = await fx.Get<IBaseApiClient>().GetAsync<List<Lesson>>("api/lessons/changes");

        Assert.True(changes.Success, changes.Message);
        // The call must succeed after a refresh, and the new refresh token must be both in use and
        // written to secure storage.
        Assert.NotEqual(guest.Data.RefreshToken, session.RefreshToken);
        Assert.Equal(session.RefreshToken, await Microsoft.Maui.Storage.SecureStorage.Default.GetAsync("app_refresh_token"));
    }

    [Fact]
    public async Task The_credit_balance_is_what_the_server_holds_and_another_users_is_refused()
    {
        var guest = await fx.Get<AuthApiClient>().AutoRegisterAsync("A", default);
        using (var scope = fx.Server.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<RemoteDbContext>();
            db.UserCredits.Add(new UserCredit { UserId = guest.Data.UserId, CurrentCredits = 5 });   // the test's own top-up
            await db.SaveChangesAsync();
        }
        var credits = fx.Get<RenraVel.Services.Remote.IUserCreditApiClient>();

        Assert.Equal(5, (await credits.GetBalanceAsync(guest.Data.UserId)).Data);
        // fx.StartGuest is the guest made at app start, which is a different account, so asking
        // for its balance must be refused with this message.
        Assert.Equal("Not your account.", (await credits.GetBalanceAsync(fx.StartGuest.Id)).Message);
    }
}
