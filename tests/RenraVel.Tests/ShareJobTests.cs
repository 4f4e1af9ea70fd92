using System.Net.Http.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using RenraVel.Helpers;
using RenraVel.Services.Api;
using RenraVel.Services.LocalServices;
using Zalrator.Contracts.Shared;
using Zalrator.Data;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;

namespace RenraVel.Tests;

/// <summary>Sharing my lessons with a friend, a lesson's sharing settings and my published lessons.</summary>
[Collection("app")]
public sealed class ShareJobTests(AppFixture fx)
{
    /// <summary>
    /// One wait limit for every page and database check in this class.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);

    /// <summary>The account's own HTTP client, signed in (a second device).</summary>
    private async Task<HttpClient> DeviceAsync(string email)
    {
        // The caller owns the returned client and disposes it.
        var http = new HttpClient { BaseAddress = new Uri(fx.ServerUrl) };
        // The password matches the one every account in these tests is created with.
        var login = await (await http.PostAsJsonAsync("/api/auth/login-email", new LoginByEmailDto { Email = email, Password = "secret12" })).Content.ReadFromJsonAsync<AuthResponse>();
        http.DefaultRequestHeaders.Authorization = new("Bearer", login.AccessToken);
        return http;
    }

    /// <summary>
    /// A signed-in user learning Japanese from English with a friend (a second account) and one
    /// lesson of their own, saved through the app's save path (stored, then uploaded).
    /// </summary>
    private async Task<(Zalrator.Identity.AppUser Me, Zalrator.Identity.AppUser Friend, string LessonUid, string Title)> UserWithFriendAndLessonAsync(VisibilityLevel visibility, string courseUid = null)
    {
        // The friend account is created first so that SignInAsync leaves the app signed in as me.
        var friend = await fx.AccountAsync(AppFixture.NewEmail(), "secret12");
        var me = await fx.SignInAsync();
        await LearnJapaneseAsync(me.Id);

        using (var theirs = await DeviceAsync(friend.Email))
            (await theirs.PostAsJsonAsync("/api/friends/request", new FriendLinkDto { LinkUid = Guid.NewGuid().ToString(), AddresseeUserId = me.Id })).EnsureSuccessStatusCode();
        using (var mine = await DeviceAsync(me.Email))
        {
            var link = await fx.ServerAsync(db => db.FriendLinks.AsNoTracking().SingleAsync(x => x.RequesterUserId == friend.Id && x.AddresseeUserId == me.Id));
            (await mine.PostAsync($"/api/friends/accept/{link.LinkUid}", null)).EnsureSuccessStatusCode();
        }

        var lessons = fx.Get<ILessonLocalService>();
        // Every lesson built here is owned by me and uses the visibility given to the helper.
        Lesson Mine(string uid, string title, LessonType type, string parent) => new()
        {
            LessonUid = uid, LessonTitle = title, LessonType = type, CourseUid = parent, OwnerId = me.Id, CreatedBy = me.Id, UpdatedBy = me.Id,
            Level = "A1", LangTarget = "ja", Visibility = visibility, CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow,
        };
        // When a course uid is given, the course is saved first with no items so the lesson can be
        // filed under it.
        if (courseUid != null)
            await lessons.AddLessonSentencesAsync(Mine(courseUid, "Course " + courseUid[..8], LessonType.Course, null), [], [], null);
        var uid = Guid.NewGuid().ToString();
        var title = "Shared " + uid[..8];
        await lessons.AddLessonSentencesAsync(Mine(uid, title, LessonType.Dialogue, courseUid),
            [new LessonItem { LessonItemUid = Guid.NewGuid().ToString(), LessonUid = uid, OrderNo = 1, TargetChunks = "おはよう", Native = "Good morning", ItemType = LessonItemType.Sentence }], [], null);
        // Waits until the upload has stored the lesson on the server.
        Assert.True(await AppFixture.Until(() => fx.ServerAsync(db => db.Lessons.AnyAsync(x => x.LessonUid == uid)), x => x));
        return (me, friend, uid, title);
    }

    /// <summary>Japanese from English, as the language pages leave it.</summary>
    private async Task LearnJapaneseAsync(string userId)
    {
        AppSettings.AppLanguage = "en";
        AppSettings.LangTarget = "ja";
        AppSettings.LangNative = "en";
        var langs = fx.Get<IUserLanguageRepository>();
        // The local language rows are written as the language setup pages would leave them:
        // Japanese as target and English as native.
        await langs.UpsertLocalAsync(new UserLanguage { UserId = userId, Language = "ja", IsTarget = true });
        await langs.UpsertLocalAsync(new UserLanguage { UserId = userId, Language = "en", IsNative = true });
    }

    [Fact]
    public async Task A_lesson_shared_with_a_friend_shows_in_their_shared_tab_and_unsharing_takes_it_back()
    {
        // The lesson starts out invite-only.
        var (me, friend, lessonUid, title) = await UserWithFriendAndLessonAsync(VisibilityLevel.InviteOnly);

        var page = fx.WaitFor(p => p.Contains(friend.Email) && p.Contains("分享課程"), Wait, "go ///MyFriendsPage");
        page = fx.WaitFor(p => p.Contains("(ShareToFriendPage)"), Wait, $"tap {AppFixture.NumberNear(page, friend.Email, "button \"分享課程\"")}");
        // Share with no lesson picked: nothing is shared.
        page = fx.Tap(page, "📤 Share To");
        Assert.Contains("list (0 items)", page);
        page = fx.Host.Run($"type {AppFixture.NumberNear(page, "input keyword for lesson", "entry")} {title}");
        page = fx.Tap(page, "🔎");
        // Picks the first search result, which is the lesson found by its title.
        fx.Host.Run($"pick {AppFixture.NumberNear(page, "選擇要分享的課程", "picker")} 1");
        // A shared lesson is listed as "(visibility) - title".
        page = fx.WaitFor(p => p.Contains($"(InviteOnly) - {title}") && p.Contains(friend.Email), Wait, $"tap {AppFixture.NumberNear(page, "📤 Share To", "button")}");
        // The server row names me as owner and is not marked for deletion.
        var share = await AppFixture.Until(() => fx.ServerAsync(db => db.LessonShares.AsNoTracking().FirstOrDefaultAsync(x => x.LessonUid == lessonUid && x.TargetUserId == friend.Id)), x => x != null);
        Assert.Equal(me.Id, share.OwnerUserId);
        Assert.False(share.IsToDelete);

        // The friend, signed in on this install: their friends page syncs the share and its lesson.
        await fx.Get<AuthApiClient>().LoginByEmailAsync(new LoginByEmailDto { Email = friend.Email, Password = "secret12" }, default);
        await LearnJapaneseAsync(friend.Id);
        // Leaves for the settings page so the friends page is opened again under the friend's
        // account.
        fx.Host.Run("go SettingPage");
        fx.WaitFor(p => p.Contains("(MyFriendsPage)") && p.Contains(me.Email), Wait, "go ///MyFriendsPage");
        // The friends page's sync stores the share in the friend's local database.
        Assert.True(await AppFixture.Until(() => fx.LocalAsync(db => db.LessonShares.AnyAsync(x => x.LessonUid == lessonUid && x.TargetUserId == friend.Id)), x => x));
        // The shared lesson appears on the friend's published tab.
        fx.WaitFor(p => p.Contains("(LessonPage) //published") && p.Contains(title), Wait, "go //published");

        // Back as the owner: unsharing takes the lesson off the list and off the server.
        await fx.Get<AuthApiClient>().LoginByEmailAsync(new LoginByEmailDto { Email = me.Email, Password = "secret12" }, default);
        page = fx.WaitFor(p => p.Contains(friend.Email) && p.Contains("分享課程"), Wait, "go ///MyFriendsPage");
        page = fx.WaitFor(p => p.Contains($"(InviteOnly) - {title}"), Wait, $"tap {AppFixture.NumberNear(page, friend.Email, "button \"分享課程\"")}");
        // Tapping the shared lesson's button removes it from the list.
        page = fx.WaitFor(p => !p.Contains($"(InviteOnly) - {title}"), Wait, $"tap {AppFixture.NumberNear(page, $"(InviteOnly) - {title}", "button")}");
        // On the server the share row stays but is marked IsToDelete.
        Assert.True((await AppFixture.Until(() => fx.ServerAsync(db => db.LessonShares.AsNoTracking().SingleAsync(x => x.ShareUid == share.ShareUid)), x => x.IsToDelete)).IsToDelete);
        // On this install the share rows of the lesson are gone.
        Assert.False(await fx.LocalAsync(db => db.LessonShares.AnyAsync(x => x.LessonUid == lessonUid)));
    }

    [Fact]
    public async Task A_lessons_sharing_settings_change_its_visibility_and_share_it_with_a_chosen_friend()
    {
        var courseUid = Guid.NewGuid().ToString();
        var (me, friend, lessonUid, title) = await UserWithFriendAndLessonAsync(VisibilityLevel.Public, courseUid);
        var course = "Course " + courseUid[..8];

        // The friend as this install knows them (from the friends page's sync).
        fx.WaitFor(p => p.Contains(friend.Email), Wait, "go ///MyFriendsPage");
        var page = fx.WaitFor(p => p.Contains("(LessonPage) //mylibrary") && p.Contains(course), Wait, "go //mylibrary");
        // The library's first item is the course, and tapping it opens its lesson list.
        fx.Host.Run($"item {AppFixture.NumberNear(page, "] list", "list")} 1");
        page = fx.WaitFor(p => p.Contains($"== {course} (LessonListPage)") && p.Contains(title), Wait);
        // Menu entry 4 of the lesson opens its sharing settings.
        page = fx.WaitFor(p => p.Contains("(LessonSharePage)") && p.Contains(friend.Email), Wait, $"menu {AppFixture.NumberNear(page, title, "menu")} 4");
        Assert.Contains("Shared with 0 users", page);

        fx.Host.Run($"tap {AppFixture.NumberNear(page, "radio \"InviteOnly\"", "radio")}");
        // Checks the friend in the list of friends to share with.
        fx.Host.Run($"toggle {AppFixture.NumberNear(page, "] list", "checkbox")}");
        page = fx.Tap(page, "Save");
        Assert.Contains("Save Complete", page);
        page = fx.Host.Run("answer OK");
        // After the alert, the page shows one user shared with and the new visibility.
        Assert.Contains("Shared with 1 users", page);
        Assert.Contains("InviteOnly", page);
        // The new visibility reaches the server's lesson, a live share to the friend is stored,
        // and the local lesson changes too.
        Assert.Equal(VisibilityLevel.InviteOnly, (await AppFixture.Until(() => fx.ServerAsync(db => db.Lessons.AsNoTracking().SingleAsync(x => x.LessonUid == lessonUid)), l => l.Visibility == VisibilityLevel.InviteOnly)).Visibility);
        Assert.True(await AppFixture.Until(() => fx.ServerAsync(db => db.LessonShares.AnyAsync(x => x.LessonUid == lessonUid && x.TargetUserId == friend.Id && x.OwnerUserId == me.Id && !x.IsToDelete)), x => x));
        Assert.Equal(VisibilityLevel.InviteOnly, await fx.LocalAsync(db => db.Lessons.Where(x => x.LessonUid == lessonUid).Select(x => x.Visibility).SingleAsync()));
    }

    [Fact]
    public async Task My_published_lessons_list_by_visibility_change_it_open_one_and_manage_its_sharing()
    {
        var courseUid = Guid.NewGuid().ToString();
        var (_, friend, lessonUid, title) = await UserWithFriendAndLessonAsync(VisibilityLevel.Public, courseUid);
        var course = "Course " + courseUid[..8];
        fx.WaitFor(p => p.Contains(friend.Email), Wait, "go ///MyFriendsPage");

        var page = fx.WaitFor(p => p.Contains("(MyPublishedPage)") && p.Contains(title), Wait, "go MyPublishedPage");
        // The list opens filtered to public lessons.
        Assert.Contains("radio \"Public\" (x)", page);
        // A keyword that none of my lessons has: an empty list.
        fx.Host.Run($"type {AppFixture.NumberNear(page, "input keyword", "entry")} zzz-none");
        page = fx.WaitFor(p => p.Contains("list (0 items)"), Wait, $"tap {AppFixture.NumberNear(page, "🔎", "button")}");
        fx.Host.Run($"type {AppFixture.NumberNear(page, "input keyword", "entry")} {title}");
        page = fx.WaitFor(p => p.Contains(title), Wait, $"tap {AppFixture.NumberNear(page, "🔎", "button")}");

        // Tapping the Private radio changes the lesson's visibility, which then reaches the
        // server.
        page = fx.Host.Run($"tap {AppFixture.NumberNear(page, "radio \"Private\"", "radio")}");
        Assert.Contains("radio \"Private\" (x)", page);
        Assert.Equal(VisibilityLevel.Private, (await AppFixture.Until(() => fx.ServerAsync(db => db.Lessons.AsNoTracking().SingleAsync(x => x.LessonUid == lessonUid)), l => l.Visibility == VisibilityLevel.Private)).Visibility);

        // The share settings open with the lesson's current visibility, Private, selected.
        page = fx.WaitFor(p => p.Contains("(LessonSharePage)") && p.Contains(friend.Email) && p.Contains("radio \"Private\" (x)"), Wait, $"tap {AppFixture.NumberNear(page, "分享設定", "button")}");
        Assert.Contains(title, page);
        page = fx.WaitFor(p => p.Contains("(MyPublishedPage)") && p.Contains(title), Wait, "back");
        // Opening the lesson shows its item page with the Japanese sentence.
        fx.WaitFor(p => p.Contains($"== {title} (LessonItemPage)") && p.Contains("おはよう"), Wait, $"tap {AppFixture.NumberNear(page, "開啟", "button")}");

        // Deleted from its course's list (after the confirmation), it leaves my published lessons read again.
        page = fx.WaitFor(p => p.Contains("(LessonPage) //mylibrary") && p.Contains(course), Wait, "go //mylibrary");
        fx.Host.Run($"item {AppFixture.NumberNear(page, "] list", "list")} 1");
        page = fx.WaitFor(p => p.Contains($"== {course} (LessonListPage)") && p.Contains(title), Wait);
        // Menu entry 6 deletes the lesson; it is gone once the confirmation is answered.
        fx.Host.Run($"menu {AppFixture.NumberNear(page, title, "menu")} 6");
        fx.WaitFor(p => !p.Contains(title), Wait, "answer 是");
        // Reloading my published lessons no longer lists the deleted lesson.
        Assert.DoesNotContain(title, fx.WaitFor(p => p.Contains("(MyPublishedPage)") && p.Contains(course), Wait, "go MyPublishedPage"));
    }
}
