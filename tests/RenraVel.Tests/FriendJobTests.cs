/*
 * Drives the app's friends page through the host's text commands, while a second account, made on
 * the server, accepts the request over plain HTTP. The test then blocks and unblocks that friend
 * in the app and reads the final link state from the server database.
 */
using System.Net.Http.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Zalrator.Contracts.Shared;
using Zalrator.Data;

namespace RenraVel.Tests;

/// <summary>Friends between the app's user and a second account that answers on the server.</summary>
[Collection("app")]
public sealed class FriendJobTests(AppFixture fx)
{
    [Fact]
    public async Task A_request_accepted_by_the_other_account_makes_a_friend_who_can_be_blocked_and_unblocked()
    {
        var other = await fx.AccountAsync(AppFixture.NewEmail(), "secret12");
        var me = await fx.SignInAsync();

        // WaitFor runs the given command, then polls the rendered page until the predicate holds
        // or 20 seconds pass.
        var page = fx.WaitFor(p => p.Contains("(MyFriendsPage)"), TimeSpan.FromSeconds(20), "go ///MyFriendsPage");
        fx.Host.Run($"type {AppFixture.NumberNear(page, "User Id", "entry")} {me.Id}");
        fx.Tap(page, "送出邀請");
        // Sending a request to one's own id must raise this alert, which the next command
        // dismisses.
        fx.WaitFor(p => p.Contains("不能加自己為好友!"), TimeSpan.FromSeconds(20));
        fx.Host.Run("answer OK");
        fx.Host.Run($"type {AppFixture.NumberNear(page, "User Id", "entry")} {other.Id}");
        fx.Host.Run($"type {AppFixture.NumberNear(page, "備註", "entry")} hello");
        fx.Tap(page, "送出邀請");
        // The pending request shows the other account's email with a cancel button.
        page = fx.WaitFor(p => p.Contains(other.Email) && p.Contains("取消"), TimeSpan.FromSeconds(20));

        // The other account accepts on its own device (its calls to the server).
        using var http = new HttpClient { BaseAddress = new Uri(fx.ServerUrl) };
        var login = await (await http.PostAsJsonAsync("/api/auth/login-email", new LoginByEmailDto { Email = other.Email, Password = "secret12" })).Content.ReadFromJsonAsync<AuthResponse>();
        http.DefaultRequestHeaders.Authorization = new("Bearer", login.AccessToken);
        using var scope = fx.Server.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<RemoteDbContext>();
        // SingleAsync also asserts that exactly one link exists from this user to the other.
        var link = await db.FriendLinks.AsNoTracking().SingleAsync(x => x.RequesterUserId == me.Id && x.AddresseeUserId == other.Id);
        Assert.Equal("hello", link.Note);
        (await http.PostAsync($"/api/friends/accept/{link.LinkUid}", null)).EnsureSuccessStatusCode();

        // Coming back to the page syncs: the app lists a friend; block, then unblock.
        fx.Host.Run("go SettingPage");
        page = fx.WaitFor(p => p.Contains(other.Email) && p.Contains("封鎖") && !p.Contains("取消"), TimeSpan.FromSeconds(20), "back");
        fx.WaitFor(p => p.Contains("確定要封鎖嗎？"), TimeSpan.FromSeconds(20), $"tap {AppFixture.NumberNear(page, other.Email, "button \"封鎖\"")}");
        page = fx.WaitFor(p => p.Contains("解除封鎖"), TimeSpan.FromSeconds(20), "answer 封鎖");
        fx.WaitFor(p => p.Contains("確定要解除封鎖嗎？"), TimeSpan.FromSeconds(20), $"tap {AppFixture.NumberNear(page, "解除封鎖", "button")}");
        // After unblocking, the friend drops off the list.
        fx.WaitFor(p => !p.Contains(other.Email), TimeSpan.FromSeconds(20), "answer 解除封鎖");
        fx.Host.Run("back");

        // AsNoTracking is needed here, because a tracked query would return the link values this
        // context loaded earlier.
        Assert.Equal(FriendStatus.None, (await db.FriendLinks.AsNoTracking().SingleAsync(x => x.LinkUid == link.LinkUid)).Status);
    }
}
