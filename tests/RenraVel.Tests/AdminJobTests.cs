/*
 * Runs the admin's member pages end to end and checks that a plain member is kept out. The first
 * test signs in as the configured admin and finds a fresh member by e-mail. It adjusts the
 * member's points after a refused non-numeric entry, toggles the Editor role, then reads
 * UserManager and UserCredits on the server to confirm both. The second test signs in as a new
 * member and checks that the library toolbar has no admin entry. It also checks that the admin
 * search and points calls fail on the server and write no credit row.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Zalrator.Data;
using Zalrator.Identity;

namespace RenraVel.Tests;

/// <summary>The admin's member search and member detail, and a member who is not an admin.</summary>
[Collection("app")]
public sealed class AdminJobTests(AppFixture fx)
{
    [Fact]
    public async Task The_admin_finds_a_member_adjusts_points_and_toggles_a_role()
    {
        var member = await fx.AccountAsync(AppFixture.NewEmail(), "secret12");
        await fx.SignInAsync(fx.AdminEmail);
        Assert.True(RenraVel.Models.UserSession.Instance.IsAdmin);

        // The first wait opens the library and returns its dump, which shows the admin toolbar
        // item. The second wait taps that item, using the number read from the first dump, and
        // waits for the member list.
        var page = fx.WaitFor(p => p.Contains("管理"), TimeSpan.FromSeconds(20), "go //mylibrary/LessonPage");
        page = fx.WaitFor(p => p.Contains("(MembersPage)"), TimeSpan.FromSeconds(20), $"tap {AppFixture.NumberNear(page, "\"管理\"", "toolbar")}");
        fx.Host.Run($"type {AppFixture.NumberNear(page, "(MembersPage)", "entry")} {member.Email}");
        // After the search button is tapped, the list must report a single hit, which is the
        // member with the unique e-mail, before its row is opened.
        page = fx.WaitFor(p => p.Contains("共 1 筆"), TimeSpan.FromSeconds(20), $"tap {AppFixture.NumberNear(page, "(MembersPage)", "button")}");
        page = fx.WaitFor(p => p.Contains("(MemberDetailPage)") && p.Contains(member.Email), TimeSpan.FromSeconds(20), $"tap {AppFixture.NumberNear(page, member.Email, "button")}");

        // A non-numeric amount is refused by the page with an alert. The final balance of exactly
        // 300 shows that it added nothing.
        fx.Host.Run($"type {AppFixture.NumberNear(page, "±點數", "entry")} abc");
        fx.Host.Run($"type {AppFixture.NumberNear(page, "理由", "entry")} welcome bonus");
        fx.Tap(page, "\"調整\"");
        fx.WaitFor(p => p.Contains("請輸入非 0 的整數點數。"), TimeSpan.FromSeconds(20));
        fx.Host.Run("answer OK");
        // Only the amount is typed again; the reason entry keeps "welcome bonus", which must then
        // show in the member's history.
        fx.Host.Run($"type {AppFixture.NumberNear(page, "±點數", "entry")} 300");
        fx.Tap(page, "\"調整\"");
        page = fx.WaitFor(p => p.Contains("點數已調整。"), TimeSpan.FromSeconds(20));
        fx.Host.Run("answer OK");
        page = fx.WaitFor(p => p.Contains("welcome bonus"), TimeSpan.FromSeconds(20));

        fx.Host.Run($"toggle {AppFixture.NumberNear(page, "Editor", "switch")}");
        using var scope = fx.Server.Services.CreateScope();
        var users = scope.ServiceProvider.GetRequiredService<UserManager<AppUser>>();
        // The role switch is saved on the server after the toggle returns, so the test polls every
        // 200 ms for up to 20 s. The assertion after the loop reports a timeout.
        var end = DateTime.UtcNow.AddSeconds(20);
        while (!await users.IsInRoleAsync(await users.FindByIdAsync(member.Id), "Editor") && DateTime.UtcNow < end) await Task.Delay(200);
        Assert.True(await users.IsInRoleAsync(await users.FindByIdAsync(member.Id), "Editor"));
        // SingleAsync requires exactly one credit row for the member, holding the 300 that was
        // adjusted.
        Assert.Equal(300, (await scope.ServiceProvider.GetRequiredService<RemoteDbContext>().UserCredits.SingleAsync(x => x.UserId == member.Id)).CurrentCredits);
    }

    [Fact]
    public async Task A_member_who_is_not_an_admin_gets_no_admin_entry_and_the_server_refuses_the_admin_calls()
    {
        var member = await fx.SignInAsync();
        // The toolbar is this member's once it names them.
        var page = fx.WaitFor(p => p.Contains("(LessonPage)") && p.Contains(member.Id), TimeSpan.FromSeconds(20), "go //mylibrary/LessonPage");
        Assert.DoesNotContain("管理", page);

        var api = fx.Get<RenraVel.Services.Remote.IAdminMembersApi>();
        // Both calls carry the member's own token through the app's clients, and Success false
        // means the server refused them.
        Assert.False((await api.SearchAsync(member.Email, 1, 10, default)).Success);
        Assert.False((await fx.Get<RenraVel.Services.Remote.IUserCreditApiClient>().AdjustPointsAsync(member.Id, 1000, "self", null, default)).Success);
        using var scope = fx.Server.Services.CreateScope();
        // No credit row exists, so the refused adjustment wrote nothing.
        Assert.False(await scope.ServiceProvider.GetRequiredService<RemoteDbContext>().UserCredits.AnyAsync(x => x.UserId == member.Id));
    }
}
