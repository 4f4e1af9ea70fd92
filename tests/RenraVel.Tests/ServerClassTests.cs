/*
 * Calls server-side services, repositories and API clients directly against the server's database.
 * Every test instance gets a random language code in _lang, and the queries filter by it, so rows
 * left by other runs or tests are not counted. The like and lesson-item tests go through HTTP, one
 * with a bearer token from the login route and one with the app's signed-in client from the
 * fixture.
 */
using System.Net.Http.Json;
using Microsoft.Extensions.DependencyInjection;
using Zalrator.Application.Services;
using Zalrator.Contracts.Shared;
using Zalrator.Data;
using Zalrator.Data.Remote;
using Zalrator.Domain.Entities;

namespace RenraVel.Tests;

/// <summary>The server-side classes of 002/006 that the app calls through no route, on the stand-in's PostgreSQL.</summary>
[Collection("app")]
public sealed class ServerClassTests(AppFixture fx)
{
    // A language code of this run only, so rows of earlier runs don't count.
    private readonly string _lang = "t" + Guid.NewGuid().ToString("N")[..6];

    [Fact]
    public async Task A_search_with_a_hashtag_and_a_word_finds_the_lessons_holding_both_by_title()
    {
        using var scope = fx.Server.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<RemoteDbContext>();
        // Adds a lesson in this run's language, with an item only when item text is given.
        Lesson Add(string title, string memo, string item = null)
        {
            var lesson = new Lesson { LessonTitle = title, Memo = memo, LangTarget = _lang, LangNative = "en" };
            if (item != null)
                lesson.Items.Add(new LessonItem { LessonUid = lesson.LessonUid, TargetChunks = item });
            db.Lessons.Add(lesson);
            return lesson;
        }
        // Of these four, only "Kyoto" (Tokyo in its item) and "Tokyo trip" (Tokyo in its title)
        // have both #travel and Tokyo; "Tokyo food" lacks the tag and "Paris" lacks the word.
        Add("Tokyo trip", "#travel #japan");
        Add("Kyoto", "#travel", "the Tokyo station");
        Add("Tokyo food", "#food");
        Add("Paris", "#travel");
        await db.SaveChangesAsync();

        var found = await new LessonSearchService(db).SearchAsync(new LessonSearchRequestDto { Query = "#travel Tokyo", LangTarget = _lang });

        // The two matches come back ordered by title.
        Assert.Equal(["Kyoto", "Tokyo trip"], found.Select(x => x.Name));
        // The hashtags of "Tokyo trip" come from its memo, in the order they are written.
        Assert.Equal(["#travel", "#japan"], found[1].Hashtags);
    }

    [Fact]
    public async Task A_prefix_gives_the_hashtag_suggestions_of_the_language_most_used_first()
    {
        using var scope = fx.Server.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<RemoteDbContext>();
        // The run id, without its leading "t", is built into every tag's text, because tag keys
        // must be unique across all languages.
        var id = _lang[1..];   // tag keys are unique across languages
        // Three tags are in this run's language and one, with the most uses, is in another
        // language.
        foreach (var (text, uses, lang) in new[] { ($"Tr{id}avel", 5, _lang), ($"tr{id}ains", 9, _lang), ($"food{id}", 20, _lang), ($"tr{id}am", 50, "other") })
            db.Hashtags.Add(new Hashtag { TagUid = Guid.NewGuid().ToString(), TagKey = text.ToLowerInvariant(), TagText = text, Lang = lang, UsageCount = uses });
        await db.SaveChangesAsync();

        // The prefix "#TR{id}" matches the lower-case keys starting "tr{id}", so "food{id}" is
        // left out and "tr{id}am" is left out by its language.
        var tags = await new HashtagRepository(db).GetSuggestionsAsync($"#TR{id}", _lang, 10);

        // Ordered by use count, 9 before 5, and each tag keeps the case of its text.
        Assert.Equal([$"tr{id}ains", $"Tr{id}avel"], tags.Select(x => x.TagText));
    }

    [Fact]
    public async Task The_second_lesson_clients_like_toggle_likes_and_unlikes_in_the_apps_like_store()
    {
        var user = await fx.AccountAsync(AppFixture.NewEmail(), "secret12");
        // The trailing slash on the base address lets relative routes such as
        // "api/auth/login-email" resolve under the server URL.
        using var http = new HttpClient { BaseAddress = new Uri(fx.ServerUrl + "/") };
        var login = await (await http.PostAsJsonAsync("api/auth/login-email", new LoginByEmailDto { Email = user.Email, Password = "secret12" })).Content.ReadFromJsonAsync<AuthResponse>();
        http.DefaultRequestHeaders.Authorization = new("Bearer", login.AccessToken);
        var lesson = new Lesson { LessonTitle = "Liked", LangTarget = _lang, Visibility = VisibilityLevel.Public };
        using (var scope = fx.Server.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<RemoteDbContext>();
            db.Lessons.Add(lesson);
            await db.SaveChangesAsync();
        }

        // The second lesson client is built on the signed-in HttpClient.
        var client = new Zalrator.Application.ApiClient.LessonApiClient(http);
        var liked = await client.ToggleLikeAsync(lesson.LessonUid);
        // The app's own like route reads the same like.
        var seen = await (await http.PostAsJsonAsync("api/lessonlikes/status", lesson.LessonUid)).Content.ReadFromJsonAsync<LessonLikeStatusDto>();
        var unliked = await client.ToggleLikeAsync(lesson.LessonUid);

        // The first toggle likes the lesson with a count of 1, and the app's route sees the same
        // like.
        Assert.Equal((true, 1, true), (liked.IsLikedByCurrentUser, liked.LikeCount, seen.IsLikedByCurrentUser));
        // The second toggle removes the like and the count returns to 0.
        Assert.Equal((false, 0), (unliked.IsLikedByCurrentUser, unliked.LikeCount));
    }

    [Fact]
    public async Task The_lesson_item_pull_gives_a_user_their_own_chunks_and_others_the_lessons()
    {
        var user = await fx.SignInAsync();
        var lesson = new Lesson { LessonTitle = "Overridden", LangTarget = _lang };
        var item = new LessonItem { LessonUid = lesson.LessonUid, TargetChunks = "Good morning／how are you?" };
        using (var scope = fx.Server.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<RemoteDbContext>();
            db.Lessons.Add(lesson);
            db.LessonItems.Add(item);
            // Both the signed-in user and another user have an override of the same item.
            db.UserTargetChunksOverrides.Add(new UserTargetChunksOverride { UserId = user.Id, LessonUid = lesson.LessonUid, LessonItemUid = item.LessonItemUid, TargetChunks = "Good morning／how are you doing?" });
            db.UserTargetChunksOverrides.Add(new UserTargetChunksOverride { UserId = "UOTHER0001", LessonUid = lesson.LessonUid, LessonItemUid = item.LessonItemUid, TargetChunks = "someone else's" });
            await db.SaveChangesAsync();
        }

        // The app's signed-in client pulls the lesson's changed items, with no date given as the
        // first argument.
        var pulled = await fx.Get<RenraVel.Services.Remote.ILessonItemApiClient>().GetChangedListAsync(null, lesson.LessonUid);

        // Exactly one item comes back, carrying the signed-in user's own chunks and not the other
        // user's.
        Assert.Equal("Good morning／how are you doing?", Assert.Single(pulled).TargetChunks);
    }
}
