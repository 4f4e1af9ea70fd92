using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;
using RenraVel.Models;
using Zalrator.Identity;

namespace RenraVel.Tests;

/// <summary>The account jobs as a person does them on the pages (typed and tapped through the host).</summary>
[Collection("app")]
public sealed class AccountJobTests(AppFixture fx)
{
    private static string NewEmail() => $"p{Guid.NewGuid():N}"[..12] + "@example.com";

    private async Task<AppUser> AccountAsync(string email, string password)
    {
        using var scope = fx.Server.Services.CreateScope();
        var user = ZalratorApi.AccountRoutes.NewUser("A");
        user.Email = email;
        user.EmailConfirmed = true;
        await scope.ServiceProvider.GetRequiredService<UserManager<AppUser>>().CreateAsync(user, password);
        return user;
    }

    private async Task<bool> PasswordIsAsync(string email, string password)
    {
        using var scope = fx.Server.Services.CreateScope();
        var users = scope.ServiceProvider.GetRequiredService<UserManager<AppUser>>();
        return await users.CheckPasswordAsync(await users.FindByEmailAsync(email), password);
    }

    private string Type(string page, string field, string text) => fx.Host.Run($"type {AppFixture.NumberNear(page, field, "entry")} {text}");
    private string Tap(string page, string label) => fx.Host.Run($"tap {AppFixture.NumberNear(page, label, "button")}");

    [Fact]
    public async Task The_guest_registers_with_email_and_password_and_confirms_the_mailed_code()
    {
        var email = NewEmail();
        var page = fx.WaitFor(p => p.Contains("(RegisterPage)"), TimeSpan.FromSeconds(20), "go RegisterPage");
        Type(page, "\"電子郵箱\"", email);
        Type(page, "\"密碼\"", "secret12");
        Type(page, "\"確認密碼\"", "secret12");
        Tap(page, "button \"註冊\"");

        page = fx.WaitFor(p => p.Contains("(EmailVerifyPage)") && p.Contains(email), TimeSpan.FromSeconds(20));
        Type(page, "輸入 6 碼註冊驗證碼", fx.CodeFor(email));
        Tap(page, "送出註冊驗證碼");
        fx.WaitFor(p => p.Contains("驗證成功"), TimeSpan.FromSeconds(20));
        fx.Host.Run("answer OK");

        fx.WaitFor(p => !p.Contains("(EmailVerifyPage)"), TimeSpan.FromSeconds(20));
        using var scope = fx.Server.Services.CreateScope();
        var user = await scope.ServiceProvider.GetRequiredService<UserManager<AppUser>>().FindByEmailAsync(email);
        Assert.True(user.EmailConfirmed);
        Assert.Equal(user.Id, UserSession.Instance.UserId);
    }

    [Fact]
    public async Task Logging_in_shows_the_servers_error_for_a_wrong_password_then_signs_in()
    {
        var email = NewEmail();
        var user = await AccountAsync(email, "secret12");
        var page = fx.WaitFor(p => p.Contains("(LoginPage)"), TimeSpan.FromSeconds(20), "go LoginPage");
        Type(page, "\"電子郵箱\"", email);
        Type(page, "\"密碼\"", "wrong-one");
        Tap(page, "button \"登入\"");
        fx.WaitFor(p => p.Contains("Invalid e-mail or password."), TimeSpan.FromSeconds(20));
        fx.Host.Run("answer OK");

        page = fx.Host.Run("show");
        Type(page, "\"密碼\"", "secret12");
        Tap(page, "button \"登入\"");

        fx.WaitFor(p => !p.Contains("(LoginPage)"), TimeSpan.FromSeconds(30));
        Assert.Equal((user.Id, email), (UserSession.Instance.UserId, UserSession.Instance.Email));
    }

    [Fact]
    public async Task A_forgotten_password_is_reset_with_the_mailed_code()
    {
        var email = NewEmail();
        await AccountAsync(email, "secret12");
        var page = fx.WaitFor(p => p.Contains("(ForgetPasswordPage)"), TimeSpan.FromSeconds(20), "go ForgetPasswordPage");
        Type(page, "Email", email);
        page = Tap(page, "寄送驗證碼");
        page = fx.WaitFor(p => p.Contains("已寄出驗證碼"), TimeSpan.FromSeconds(20));
        Type(page, "驗證碼", fx.CodeFor(email));
        Type(page, "新的密碼", "another34");
        page = Type(page, "確認密碼", "another34");
        Tap(page, "重設密碼");

        fx.WaitFor(p => !p.Contains("(ForgetPasswordPage)"), TimeSpan.FromSeconds(20));
        Assert.True(await PasswordIsAsync(email, "another34"));
    }
}
