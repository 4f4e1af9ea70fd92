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
        Lesson Add(string title, string memo, string item = null)
        {
            var lesson = new Lesson { LessonTitle = title, Memo = memo, LangTarget = _lang, LangNative = "en" };
            if (item != null)
                lesson.Items.Add(new LessonItem { LessonUid = lesson.LessonUid, TargetChunks = item });
            db.Lessons.Add(lesson);
            return lesson;
        }
        Add("Tokyo trip", "#travel #japan");
        Add("Kyoto", "#travel", "the Tokyo station");
        Add("Tokyo food", "#food");
        Add("Paris", "#travel");
        await db.SaveChangesAsync();

        var found = await new LessonSearchService(db).SearchAsync(new LessonSearchRequestDto { Query = "#travel Tokyo", LangTarget = _lang });

        Assert.Equal(["Kyoto", "Tokyo trip"], found.Select(x => x.Name));
        Assert.Equal(["#travel", "#japan"], found[1].Hashtags);
    }

    [Fact]
    public async Task A_prefix_gives_the_hashtag_suggestions_of_the_language_most_used_first()
    {
        using var scope = fx.Server.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<RemoteDbContext>();
        var id = _lang[1..];   // tag keys are unique across languages
        foreach (var (text, uses, lang) in new[] { ($"Tr{id}avel", 5, _lang), ($"tr{id}ains", 9, _lang), ($"food{id}", 20, _lang), ($"tr{id}am", 50, "other") })
            db.Hashtags.Add(new Hashtag { TagUid = Guid.NewGuid().ToString(), TagKey = text.ToLowerInvariant(), TagText = text, Lang = lang, UsageCount = uses });
        await db.SaveChangesAsync();

        var tags = await new HashtagRepository(db).GetSuggestionsAsync($"#TR{id}", _lang, 10);

        Assert.Equal([$"tr{id}ains", $"Tr{id}avel"], tags.Select(x => x.TagText));
    }
}
