/*
 * Drives the app's account pages through the headless host's text commands and checks each outcome
 * in the server's own account store. The flows covered are registration with a mailed code, e-mail
 * login, password reset and change, logout, routing on a later start, and Google sign-up and
 * sign-in. Each test makes a fresh e-mail with AppFixture.NewEmail, so tests in the shared "app"
 * collection never reuse an account. Pages are read as text dumps returned by fx.WaitFor, fx.Tap
 * and fx.Host.Run, and a field is addressed by the number NumberNear finds beside its label in a
 * dump, so a test takes numbers from a dump of the screen it acts on. An alert a page raises is
 * closed with "answer OK" before the test goes on.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;
using RenraVel.Models;
using Zalrator.Identity;

namespace RenraVel.Tests;

/// <summary>The account jobs as a person does them on the pages (typed and tapped through the host).</summary>
[Collection("app")]
public sealed class AccountJobTests(AppFixture fx)
{
    /// <summary>
    /// Uses a scope of its own on the server's container, so it reads what the server has saved.
    /// FindByEmailAsync must find the account, so the e-mail has to be registered already.
    /// </summary>
    private async Task<bool> PasswordIsAsync(string email, string password)
    {
        using var scope = fx.Server.Services.CreateScope();
        var users = scope.ServiceProvider.GetRequiredService<UserManager<AppUser>>();
        return await users.CheckPasswordAsync(await users.FindByEmailAsync(email), password);
    }

    /// <summary>
    /// Sends "type N text", where N is the number NumberNear finds for the entry beside the label
    /// in the given dump. Returns the dump the host gives back, which callers reuse when later
    /// numbers must come from the screen after typing.
    /// </summary>
    private string Type(string page, string field, string text) => fx.Host.Run($"type {AppFixture.NumberNear(page, field, "entry")} {text}");
    [Fact]
    public async Task The_guest_registers_with_email_and_password_and_confirms_the_mailed_code()
    {
        var email = AppFixture.NewEmail();
        // The last argument is the command that opens the register page. The dump the wait returns
        // is where the three entry numbers below are read from.
        var page = fx.WaitFor(p => p.Contains("(RegisterPage)"), TimeSpan.FromSeconds(20), "go RegisterPage");
        Type(page, "\"電子郵箱\"", email);
        Type(page, "\"密碼\"", "secret12");
        Type(page, "\"確認密碼\"", "secret12");
        fx.Tap(page, "button \"註冊\"");

        page = fx.WaitFor(p => p.Contains("(EmailVerifyPage)") && p.Contains(email), TimeSpan.FromSeconds(20));
        // Resend first: the new code is the one that counts, and the 60 s cooldown must not hold up submitting it.
        fx.Tap(page, "重寄驗證信");
        page = fx.WaitFor(p => p.Contains("驗證信已寄出"), TimeSpan.FromSeconds(20));
        Type(page, "輸入 6 碼註冊驗證碼", fx.CodeFor(email));
        fx.Tap(page, "送出註冊驗證碼");
        fx.WaitFor(p => p.Contains("驗證成功"), TimeSpan.FromSeconds(20));
        // The success alert must be closed before the page can leave verification.
        fx.Host.Run("answer OK");

        // The server is only read once the page has left verification, so the confirmation is
        // saved by then. The session's user id must equal the registered account's id.
        fx.WaitFor(p => !p.Contains("(EmailVerifyPage)"), TimeSpan.FromSeconds(20));
        using var scope = fx.Server.Services.CreateScope();
        var user = await scope.ServiceProvider.GetRequiredService<UserManager<AppUser>>().FindByEmailAsync(email);
        Assert.True(user.EmailConfirmed);
        Assert.Equal(user.Id, UserSession.Instance.UserId);
    }

    [Fact]
    public async Task Logging_in_shows_the_servers_error_for_a_wrong_password_then_signs_in()
    {
        var email = AppFixture.NewEmail();
        // The account exists on the server before the page opens. The wrong password must bring up
        // an alert with the server's own error text.
        var user = await fx.AccountAsync(email, "secret12");
        var page = fx.WaitFor(p => p.Contains("(LoginPage)"), TimeSpan.FromSeconds(20), "go LoginPage");
        Type(page, "\"電子郵箱\"", email);
        Type(page, "\"密碼\"", "wrong-one");
        fx.Tap(page, "button \"登入\"");
        fx.WaitFor(p => p.Contains("Invalid e-mail or password."), TimeSpan.FromSeconds(20));
        fx.Host.Run("answer OK");

        // This is a fresh dump taken after the alert closes. Only the password is typed again, so
        // the e-mail typed before must still be in its entry for the login to succeed.
        page = fx.Host.Run("show");
        Type(page, "\"密碼\"", "secret12");
        fx.Tap(page, "button \"登入\"");

        fx.WaitFor(p => !p.Contains("(LoginPage)"), TimeSpan.FromSeconds(30));
        // The user id and e-mail are compared as one tuple, so a mismatch in either fails with
        // both shown.
        Assert.Equal((user.Id, email), (UserSession.Instance.UserId, UserSession.Instance.Email));
    }

    [Fact]
    public async Task A_forgotten_password_is_reset_with_the_mailed_code()
    {
        var email = AppFixture.NewEmail();
        await fx.AccountAsync(email, "secret12");
        var page = fx.WaitFor(p => p.Contains("(ForgetPasswordPage)"), TimeSpan.FromSeconds(20), "go ForgetPasswordPage");
        Type(page, "Email", email);
        // The dump from the tap is replaced by the one the wait returns. That dump shows the sent
        // notice, and the code entry's number is read from it.
        page = fx.Tap(page, "寄送驗證碼");
        page = fx.WaitFor(p => p.Contains("已寄出驗證碼"), TimeSpan.FromSeconds(20));
        Type(page, "驗證碼", fx.CodeFor(email));
        Type(page, "新的密碼", "another34");
        // The last type's returned dump is used for the tap, so the reset button's number comes
        // from the screen with all three entries filled.
        page = Type(page, "確認密碼", "another34");
        fx.Tap(page, "重設密碼");

        fx.WaitFor(p => !p.Contains("(ForgetPasswordPage)"), TimeSpan.FromSeconds(20));
        // Only the new password must now open the account.
        Assert.True(await PasswordIsAsync(email, "another34"));
    }

    [Fact]
    public async Task A_signed_in_user_changes_the_password_after_a_wrong_current_one_is_refused()
    {
        var email = AppFixture.NewEmail();
        await fx.AccountAsync(email, "secret12");
        var auth = fx.Get<RenraVel.Services.Api.AuthApiClient>();
        // Signs in through the app's own client, not the pages, so the change-password page opens
        // with a live session.
        Assert.True((await auth.LoginByEmailAsync(new Zalrator.Contracts.Shared.LoginByEmailDto { Email = email, Password = "secret12" }, default)).Success);

        var page = fx.WaitFor(p => p.Contains("(ChangePasswordPage)"), TimeSpan.FromSeconds(20), "go ChangePasswordPage");
        Type(page, "目前密碼", "not-mine");
        Type(page, "新密碼", "changed56");
        page = Type(page, "確認新密碼", "changed56");
        fx.Tap(page, "button \"變更密碼\"");
        // The page answers both the refusal and the success with an alert. Between the two tries,
        // the server must still hold the old password.
        fx.WaitFor(p => p.Contains("! alert"), TimeSpan.FromSeconds(20));
        fx.Host.Run("answer OK");
        Assert.True(await PasswordIsAsync(email, "secret12"));

        // Only the current password is typed again. The two new-password entries keep what was
        // typed on the first try.
        page = Type(fx.Host.Run("show"), "目前密碼", "secret12");
        fx.Tap(page, "button \"變更密碼\"");
        fx.WaitFor(p => p.Contains("! alert"), TimeSpan.FromSeconds(20));
        fx.Host.Run("answer OK");

        fx.WaitFor(p => !p.Contains("(ChangePasswordPage)"), TimeSpan.FromSeconds(20));
        Assert.True(await PasswordIsAsync(email, "changed56"));
    }

    [Fact]
    public async Task Logging_out_from_the_library_forgets_the_session_and_opens_the_login_page()
    {
        var email = AppFixture.NewEmail();
        await fx.AccountAsync(email, "secret12");
        Assert.True((await fx.Get<RenraVel.Services.Api.AuthApiClient>().LoginByEmailAsync(new Zalrator.Contracts.Shared.LoginByEmailDto { Email = email, Password = "secret12" }, default)).Success);

        // Languages already chosen, so the library opens instead of the language setup.
        RenraVel.Helpers.AppSettings.AppLanguage = "zh-TW";
        // fx.Services is the app's container, not the server's. The languages go into the device's
        // store under the user id that the API login put in the session.
        using (var scope = fx.Services.CreateScope())
        {
            var languages = scope.ServiceProvider.GetRequiredService<Zalrator.Domain.Interfaces.IUserLanguageRepository>();
            await languages.UpsertAsync(new Zalrator.Domain.Entities.UserLanguage { UserId = UserSession.Instance.UserId, Language = "ja", IsTarget = true });
            await languages.UpsertAsync(new Zalrator.Domain.Entities.UserLanguage { UserId = UserSession.Instance.UserId, Language = "zh-TW", IsNative = true });
        }

        var page = fx.WaitFor(p => p.Contains("(LessonPage)") && p.Contains("toolbar \"登出\""), TimeSpan.FromSeconds(30), "go ///mylibrary");
        // Pulls the item number out of a dump line. For example, "  [7] toolbar \"登出\"" is
        // trimmed, its first character "[" is dropped, and it is split at "]", which leaves "7".
        var n = page.Split('\n').First(l => l.Contains("toolbar \"登出\"")).Trim()[1..].Split(']')[0];
        fx.Host.Run($"tap {n}");

        fx.WaitFor(p => p.Contains("(LoginPage)"), TimeSpan.FromSeconds(20));
        // Logging out must clear the token both in memory and in secure storage.
        Assert.Null(UserSession.Instance.AccessToken);
        Assert.Null(await Microsoft.Maui.Storage.SecureStorage.Default.GetAsync("app_access_token"));
    }

    /// <summary>What BootstrapPage does on a later start: the view model's routing, on the UI thread.</summary>
    private string StartAgain() => fx.Host.Ui.Invoke(() => fx.Get<RenraVel.ViewModels.BootstrapViewModel>().InitializeAsync());

    [Fact]
    public async Task A_later_start_refreshes_the_stored_session_and_routes_by_the_accounts_state()
    {
        var auth = fx.Get<RenraVel.Services.Api.AuthApiClient>();
        var login = new Zalrator.Contracts.Shared.LoginByEmailDto { Email = AppFixture.NewEmail(), Password = "secret12" };
        var user = await fx.AccountAsync(login.Email, login.Password);
        // The login goes through the app's client, so StartAgain has a stored session to refresh.
        Assert.True((await auth.LoginByEmailAsync(login, default)).Success);
        RenraVel.Helpers.AppSettings.AppLanguage = "zh-TW";
        using (var scope = fx.Services.CreateScope())
        {
            var languages = scope.ServiceProvider.GetRequiredService<Zalrator.Domain.Interfaces.IUserLanguageRepository>();
            await languages.UpsertAsync(new Zalrator.Domain.Entities.UserLanguage { UserId = user.Id, Language = "ko", IsTarget = true });
            await languages.UpsertAsync(new Zalrator.Domain.Entities.UserLanguage { UserId = user.Id, Language = "en", IsNative = true });
        }

        // Verified, languages chosen: the full sync runs (the queued languages reach the server) and the library opens.
        Assert.Equal("///mylibrary", StartAgain());
        // There must be exactly two rows: the two languages queued on the device reached the
        // server during the start's sync.
        using (var scope = fx.Server.Services.CreateScope())
            Assert.Equal(2, scope.ServiceProvider.GetRequiredService<Zalrator.Data.RemoteDbContext>().UserLanguages.Count(x => x.UserId == user.Id));

        // A registered but unconfirmed e-mail goes to the verification page.
        var guest = await auth.AutoRegisterAsync("A", default);
        await auth.RegisterAsync(new Zalrator.Contracts.Shared.RegisterDto { Email = AppFixture.NewEmail(), UserId = guest.Data.UserId, Password = "secret12" });
        Assert.Equal("/EmailVerifyPage", StartAgain());
    }

    [Fact]
    public async Task Signing_up_with_google_goes_through_the_sign_in_stand_in_and_stores_the_session()
    {
        var page = fx.WaitFor(p => p.Contains("(RegisterPage)"), TimeSpan.FromSeconds(20), "go RegisterPage");
        // The tap starts a sign-in flow on the server. The test then plays the browser with a
        // brand-new e-mail, so the account can only have come from this sign-up.
        fx.Tap(page, "以 Google 註冊");

        var email = AppFixture.NewEmail();
        await ChooseGoogleAccountAsync("signup", email);

        fx.WaitFor(p => !p.Contains("(RegisterPage)"), TimeSpan.FromSeconds(30));
        Assert.Equal(email, UserSession.Instance.Email);
        using var server = fx.Server.Services.CreateScope();
        var user = await server.ServiceProvider.GetRequiredService<UserManager<AppUser>>().FindByEmailAsync(email);
        // The account must be marked as linked, and the app's session must belong to it.
        Assert.True(user.IsGoogleLinked);
        Assert.Equal(user.Id, UserSession.Instance.UserId);
    }

    /// <summary>The person's browser: the stand-in's page asks which Google e-mail to use.</summary>
    private async Task ChooseGoogleAccountAsync(string flow, string email)
    {
        string sessionId = null;
        for (var i = 0; i < 40 && sessionId == null; i++, Thread.Sleep(250))
        {
            using var scope = fx.Server.Services.CreateScope();
            sessionId = scope.ServiceProvider.GetRequiredService<Zalrator.Data.RemoteDbContext>().OauthFlowSessions
                .Where(f => f.Provider == "Google:" + flow && f.Status == "Pending").OrderByDescending(f => f.CreatedAt).Select(f => f.SessionId).FirstOrDefault();
        }
        using var browser = new HttpClient();
        var consent = await browser.PostAsync(fx.ServerUrl + "/google/consent", new FormUrlEncodedContent(new Dictionary<string, string> { ["sessionId"] = sessionId, ["email"] = email, ["name"] = "Pat" }));
        consent.EnsureSuccessStatusCode();
    }

    [Fact]
    public async Task Logging_in_with_google_signs_in_the_linked_account()
    {
        var email = AppFixture.NewEmail();
        var user = await fx.AccountAsync(email, "secret12");
        using (var scope = fx.Server.Services.CreateScope())
        {
            var users = scope.ServiceProvider.GetRequiredService<UserManager<AppUser>>();
            var linked = await users.FindByIdAsync(user.Id);
            // The Google id is "g-" plus the first 16 hex characters of Tokens.Hash over the
            // lower-cased e-mail. The test passes only if the id the server derives for the
            // consented e-mail equals this value.
            linked.GoogleId = "g-" + ZalratorApi.Tokens.Hash(email.ToLowerInvariant())[..16];
            linked.IsGoogleLinked = true;
            await users.UpdateAsync(linked);
        }

        var page = fx.WaitFor(p => p.Contains("(LoginPage)"), TimeSpan.FromSeconds(20), "go LoginPage");
        fx.Tap(page, "以 Google 登入");
        await ChooseGoogleAccountAsync("login", email);

        fx.WaitFor(p => !p.Contains("(LoginPage)"), TimeSpan.FromSeconds(30));
        Assert.Equal((user.Id, email), (UserSession.Instance.UserId, UserSession.Instance.Email));
    }
}
