/*
 * Tests the profile page, credit handling and the web pages that the app opens with a one-time
 * sign-in ticket. Credits are written straight into the server database by GiveCreditsAsync
 * because billing reports the account as unpaid. Outcomes are checked both in the page dump and on
 * the server, through UserManager and the analytics events.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;
using Zalrator.Data;
using Zalrator.Domain.Entities;
using Zalrator.Identity;

namespace RenraVel.Tests;

/// <summary>My profile, credits, and the web pages opened with an SSO ticket.</summary>
[Collection("app")]
public sealed class ProfileJobTests(AppFixture fx)
{
    /// <summary>Credits given by the test itself (billing answers unpaid).</summary>
    private async Task GiveCreditsAsync(string userId, decimal credits)
    {
        // The credit balance row and a matching ledger entry are added together, so the profile's
        // ledger shows "test grant" with the same balance.
        using var scope = fx.Server.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<RemoteDbContext>();
        // Each call adds a new UserCredit row, so each test calls this once per user.
        db.UserCredits.Add(new UserCredit { UserId = userId, CurrentCredits = credits });
        db.CreditTransactions.Add(new CreditTransaction { TxnUid = Guid.NewGuid().ToString(), UserId = userId, Delta = credits, BalanceAfter = credits, Source = CreditSource.AdminGrant, Reason = "test grant" });
        await db.SaveChangesAsync();
    }

    [Fact]
    public async Task My_profile_shows_the_account_plan_and_ledger_and_changes_the_display_name()
    {
        var user = await fx.SignInAsync();
        await GiveCreditsAsync(user.Id, 500);

        // The profile page is ready once it shows the email, a balance of 500 and the grant in the
        // ledger.
        var page = fx.WaitFor(p => p.Contains(user.Email) && p.Contains("剩餘點數:500") && p.Contains("test grant"), TimeSpan.FromSeconds(20), "go MyProfilePage");
        Assert.Contains("FREE", page);

        var name = AppFixture.NumberNear(page, "暱稱：", "entry");
        // A display name of blank spaces is refused with a failure alert.
        fx.Host.Run($"type {name}  ");
        fx.Host.Run($"tap {AppFixture.NumberNear(page, "儲存", "button")}");
        fx.WaitFor(p => p.Contains("Failed to update profile."), TimeSpan.FromSeconds(20));
        fx.Host.Run("answer OK");

        // A real name is then accepted.
        fx.Host.Run($"type {name} Neo");
        fx.Host.Run($"tap {AppFixture.NumberNear(page, "儲存", "button")}");
        fx.WaitFor(p => p.Contains("Profile updated successfully."), TimeSpan.FromSeconds(20));
        fx.Host.Run("answer OK");
        fx.Host.Run("back");

        using var scope = fx.Server.Services.CreateScope();
        // The new display name is read back from the server's user store.
        Assert.Equal("Neo", (await scope.ServiceProvider.GetRequiredService<UserManager<AppUser>>().FindByIdAsync(user.Id)).DisplayName);
    }

    [Fact]
    public async Task With_no_credits_a_translation_is_refused_with_the_apps_alert_and_the_library_opens()
    {
        var user = await fx.SignInAsync();
        // A negative grant leaves the account overdrawn at -5.
        await GiveCreditsAsync(user.Id, -5);   // overdrawn
        // The session balance is set to 0 here; the final assertion shows that it is later
        // reloaded from the server as -5.
        RenraVel.Models.UserSession.Instance.Balance = 0;
        fx.Host.Run("go MyProfilePage");

        // Creating the "Cloud" translator starts the credit check.
        fx.Get<RenraVel.Services.Translators.ITranslatorProviderFactory>().Create(null, null, "Cloud");
        // The check runs unawaited: its exception reaches App's handler as an unobserved task exception.
        var page = fx.WaitFor(p => { GC.Collect(); GC.WaitForPendingFinalizers(); return p.Contains("點數不足"); }, TimeSpan.FromSeconds(20));
        Assert.Contains("沒有點數可以使用", page);
        fx.Host.Run("answer Ok");
        // The library opens (and, for an account without languages, sends on to the language setup).
        fx.WaitFor(p => p.Contains(" //mylibrary"), TimeSpan.FromSeconds(20));
        // After the alert the session balance has been reloaded from the server, whose value is
        // -5.
        Assert.Equal(-5, RenraVel.Models.UserSession.Instance.Balance);
    }

    [Fact]
    public async Task The_subscription_and_invitation_pages_open_the_account_on_the_web_with_a_one_time_ticket()
    {
        var user = await fx.SignInAsync();
        using var http = new HttpClient();
        // Opens a page by its route, taps its button, and takes the URL from the first dump line
        // that names a web view.
        string Open(string route, string button)
        {
            var page = fx.WaitFor(p => p.Contains($"({route})"), TimeSpan.FromSeconds(20), $"go {route}");
            var url = fx.WaitFor(p => p.Contains(" web "), TimeSpan.FromSeconds(20), $"tap {AppFixture.NumberNear(page, button, "button")}")
                .Split('\n').First(l => l.Contains(" web ")).Trim()[4..];
            fx.Host.Run("back");
            // The URL is a sign-in through the server's SSO route carrying a ticket.
            Assert.StartsWith(fx.ServerUrl + "/Account/SsoLogin?ticket=", url);
            return url;
        }

        var billing = Open("SubscriptionPage", "開啟訂閱方案");
        // The first request with the ticket signs in and shows the unpaid free plan.
        Assert.Contains("Plan: FREE (unpaid)", await http.GetStringAsync(billing));
        // The ticket is good once.
        Assert.Equal(System.Net.HttpStatusCode.BadRequest, (await http.GetAsync(billing)).StatusCode);

        var invitation = Open("InvitationPage", "開啟邀請頁");
        // The invitation page shows the user's id as the invitation code.
        Assert.Contains($"Your invitation code: {user.Id}", await http.GetStringAsync(invitation));

        using var scope = fx.Server.Services.CreateScope();
        // Opening the two pages records the "go_pricing" and "invitation_open" analytics events
        // for this user.
        var events = scope.ServiceProvider.GetRequiredService<RemoteDbContext>().Set<AnalyticsEvent>().Where(x => x.UserId == user.Id).Select(x => x.EventName).ToList();
        Assert.Contains("go_pricing", events);
        Assert.Contains("invitation_open", events);
    }
}
