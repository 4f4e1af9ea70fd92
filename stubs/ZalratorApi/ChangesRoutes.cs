// Part of the server stand-in: the `…/changes?since=` pulls of the app's sync, each answered by
// 002's BaseChangedListRepository (no since: the user's live rows; since: rows changed after it,
// deletions included).
using System.Linq.Expressions;
using System.Security.Claims;
using Microsoft.EntityFrameworkCore;
using Zalrator.Application.Extensions;
using Zalrator.Data;
using Zalrator.Data.Remote;
using Zalrator.Domain.Entities;

namespace ZalratorApi;

/// <summary>BaseChangedListRepository for one entity, with its owner rule and optional scope.</summary>
public sealed class ChangedList<T>(
    RemoteDbContext db,
    Func<string, Expression<Func<T, bool>>> user,
    Expression<Func<T, DateTime>> updatedAt,
    Expression<Func<T, bool>> deleted,
    Func<string, Expression<Func<T, bool>>> scope = null) : BaseChangedListRepository<T>(db) where T : class
{
    protected override Expression<Func<T, bool>> UserCondition(string userId) => user(userId);
    protected override Expression<Func<T, DateTime>> UpdatedAtSelector() => updatedAt;
    protected override Expression<Func<T, bool>> IsDeletedSelector() => deleted;
    protected override Expression<Func<T, bool>> ScopeCondition(string userId, string scopeUid) => scope?.Invoke(scopeUid) ?? base.ScopeCondition(userId, scopeUid);
}

public static class ChangesRoutes
{
    public static void MapChangesRoutes(this WebApplication app)
    {
        var api = app.MapGroup("/api").RequireAuthorization();

        Map<UserLanguage>(api, "user-languages", u => x => x.UserId == u, x => x.UpdatedAt, x => x.IsToDelete);
        // Words, lexemes and forms are shared by all users.
        Map<WordLexeme>(api, "wordlexemes", _ => x => true, x => x.UpdatedAt, x => x.IsToDelete);
        Map<Word>(api, "words", _ => x => true, x => x.UpdatedAt, x => x.IsToDelete);
        Map<WordForm>(api, "wordforms", _ => x => true, x => x.UpdatedAt, x => x.IsToDelete);
        Map<FriendLink>(api, "friends", u => x => x.RequesterUserId == u || x.AddresseeUserId == u, x => x.UpdatedAt, x => x.IsToDelete);
        // Official lessons (no owner), published ones (public), the user's own and those shared
        // with the user; courseUid narrows to a course or one lesson. Their items and translations
        // follow the lesson.
        Map<Lesson>(api, "lessons", u => x => x.OwnerId == null || x.Visibility == VisibilityLevel.Public || x.OwnerId == u || x.CreatedBy == u || x.Shares.Any(s => s.TargetUserId == u && !s.IsToDelete), x => x.UpdatedAt, x => x.IsToDelete,
            "courseUid", s => x => x.CourseUid == s || x.LessonUid == s, x => x.CourseUid != null);
        Map<LessonItem>(api, "lessonitems", u => x => x.Lesson.OwnerId == null || x.Lesson.Visibility == VisibilityLevel.Public || x.Lesson.OwnerId == u || x.Lesson.CreatedBy == u || x.Lesson.Shares.Any(s => s.TargetUserId == u && !s.IsToDelete),
            x => x.UpdatedAt, x => x.IsToDelete, "lessonUid", s => x => x.LessonUid == s, x => x.SentenceItemUid != null);
        Map<Translation>(api, "translations", u => x => x.Lesson.OwnerId == null || x.Lesson.Visibility == VisibilityLevel.Public || x.Lesson.OwnerId == u || x.Lesson.CreatedBy == u || x.Lesson.Shares.Any(s => s.TargetUserId == u && !s.IsToDelete),
            x => x.UpdatedAt, x => x.IsToDelete, "lessonUid", s => x => x.LessonUid == s);
        Map<UserNote>(api, "usernotes", u => x => x.UserId == u, x => x.UpdatedAt, x => x.IsToDelete, "lessonUid", s => x => x.LessonUid == s);
        Map<LessonShare>(api, "lessonshares", u => x => x.OwnerUserId == u || x.TargetUserId == u, x => x.UpdatedAt, x => x.IsToDelete);
        Map<UserLessonLink>(api, "userlessonlinks", u => x => x.UserId == u, x => x.UpdatedAt, x => x.IsToDelete);
        Map<LearningBook>(api, "learningbooks", u => x => x.UserId == u, x => x.UpdatedAt, x => x.IsToDelete);
        Map<LearningItem>(api, "learningitems", u => x => x.UserId == u, x => x.UpdatedAt, x => x.IsToDelete, "lbUid", s => x => x.LBUid == s);
        Map<SrsState>(api, "srsstates", u => x => x.UserId == u, x => x.UpdatedAt, x => x.IsToDelete);
        Map<FlashcardHistory>(api, "flashcardhistories", u => x => x.UserId == u, x => x.UpdatedAt, x => x.IsToDelete);
    }

    private static void Map<T>(RouteGroupBuilder api, string route,
        Func<string, Expression<Func<T, bool>>> user, Expression<Func<T, DateTime>> updatedAt, Expression<Func<T, bool>> deleted,
        string scopeParameter = null, Func<string, Expression<Func<T, bool>>> scope = null, Func<T, bool> later = null) where T : class
    {
        // Rows that point at others of the list (a course's lessons, a sentence's items) come after
        // them: the app stores the rows in the order given, under its foreign keys.
        api.MapGet($"/{route}/changes", async (HttpContext http, ClaimsPrincipal me, RemoteDbContext db, DateTime? since, CancellationToken ct) =>
        {
            var list = new ChangedList<T>(db, user, updatedAt, deleted, scope);
            var scopeUid = scopeParameter == null ? null : http.Request.Query[scopeParameter].ToString();
            since = since?.ToUniversalTime();
            var rows = string.IsNullOrEmpty(scopeUid)
                ? await list.GetChangedListAsync(me.Identity.Name, since, ct)
                : await list.GetChangedListAsync(me.Identity.Name, since, scopeUid, ct);
            // As the server does, a user's own chunks and translations stand in the items they pull.
            if (rows is List<LessonItem> items)
                await items.ApplyOverridesAsync(db, me.Identity.Name, ct);
            // A lesson's course comes with it, whatever the course's own visibility or update time:
            // the app stores a lesson only under its course.
            if (rows is List<Lesson> lessons)
            {
                var courses = lessons.Select(x => x.CourseUid).Where(x => x != null).Except(lessons.Select(x => x.LessonUid)).ToList();
                lessons.AddRange(await db.Lessons.AsNoTracking().Where(x => courses.Contains(x.LessonUid)).ToListAsync(ct));
            }
            return later == null ? rows : rows.OrderBy(later).ToList();
        });
    }
}
