// Part of the server stand-in: lessons, likes, the user's library links and notes.
// What the app uploads is stored in RemoteDbContext with the server's clock as UpdatedAt,
// so that the `…/changes` pulls (ChangesRoutes) hand it to the user's other installs.
using System.Security.Claims;
using Microsoft.EntityFrameworkCore;
using Zalrator.Contracts.Shared;
using Zalrator.Data;
using Zalrator.Domain.Entities;

namespace ZalratorApi;

public static class LessonRoutes
{
    public static void MapLessonRoutes(this WebApplication app)
    {
        var api = app.MapGroup("/api").RequireAuthorization();

        // A new or changed lesson with its items, translations, words and forms (LessonSyncService).
        api.MapPost("/lessons/batch", async (LessonAddItemsDto dto, ClaimsPrincipal me, RemoteDbContext db) =>
        {
            var userId = me.Identity.Name;
            if (string.IsNullOrEmpty(dto.Lesson?.LessonUid))
                return ApiHost.Error("No lesson.");
            var lesson = await db.Lessons.FindAsync(dto.Lesson.LessonUid);
            if (lesson != null && lesson.CreatedBy != userId && lesson.OwnerId != userId)
                return ApiHost.Error("Not your lesson.", StatusCodes.Status403Forbidden);
            // Items added to a stored lesson name it by its uid alone (LessonItemExtension.ToImportDto): it stays as it is.
            var named = lesson != null && dto.Lesson.LessonTitle == null;
            lesson ??= db.Lessons.Add(new Lesson { LessonUid = dto.Lesson.LessonUid, CreatedBy = userId, CreatedAt = DateTime.UtcNow }).Entity;
            if (!named)
                db.Entry(lesson).CurrentValues.SetValues(dto.Lesson);
            lesson.CourseUid = NullIfEmpty(lesson.CourseUid);
            Stamp(lesson, userId);

            foreach (var w in dto.Words)
            {
                if (await db.WordLexemes.FindAsync(w.LexemeId) == null)
                    db.WordLexemes.Add(new WordLexeme { LexemeId = w.LexemeId, LangTarget = w.LangTarget, Lemma = w.Lemma, CreatedBy = userId, CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow });
                Stamp(await Upsert(db.Words, w.WordId, w, db), userId);
            }
            foreach (var f in dto.WordForms)
            {
                if (string.IsNullOrEmpty(f.FormId))
                    f.FormId = Guid.NewGuid().ToString();
                // A form is one per text and language: another install's id for it names the stored one.
                f.FormId = await db.WordForms.Where(x => x.FormTextNorm == f.FormTextNorm && x.LangTarget == f.LangTarget && x.FormId != f.FormId)
                    .Select(x => x.FormId).FirstOrDefaultAsync() ?? f.FormId;
                var form = await Upsert(db.WordForms, f.FormId, f, db);
                form.CreatedBy ??= userId;
                Stamp(form, userId);
            }
            // Sentences before the items that point at them.
            foreach (var i in dto.Items.OrderBy(i => string.IsNullOrEmpty(i.SentenceItemUid) ? 0 : 1))
            {
                var item = await Upsert(db.LessonItems, i.LessonItemUid, i, db);
                if (db.Entry(item).State == EntityState.Added && string.IsNullOrEmpty(item.CreatedBy))
                    item.CreatedBy = userId;
                item.LessonUid = lesson.LessonUid;
                item.SentenceItemUid = NullIfEmpty(item.SentenceItemUid);
                Stamp(item, userId);
            }
            foreach (var t in dto.Translations)
                Stamp(await Upsert(db.Translations, t.TranslationUid, t, db), userId);
            if (dto.Link != null)
                await SetLinkAsync(db, userId, dto.Link.LessonUid ?? lesson.LessonUid, dto.Link.LinkUid, false);
            await db.SaveChangesAsync();
            return Results.Ok(true);
        });

        // The editor's AI word refresh: the item now stands for the renewed word (LessonItemLocalService.RenewLessonWordAsync).
        api.MapPost("/lessonitems/renewword", async (RenewLessonWordDto dto, ClaimsPrincipal me, RemoteDbContext db) =>
        {
            var userId = me.Identity.Name;
            var item = await db.LessonItems.Include(x => x.Lesson).FirstOrDefaultAsync(x => x.LessonItemUid == dto.LessonItemUid);
            if (item == null || dto.word == null)
                return ApiHost.Error("No such lesson item.", StatusCodes.Status404NotFound);
            if (item.Lesson.CreatedBy != userId && item.Lesson.OwnerId != userId)
                return ApiHost.Error("Not your lesson.", StatusCodes.Status403Forbidden);
            if (await db.WordLexemes.FindAsync(dto.word.LexemeId) == null)
                db.WordLexemes.Add(new WordLexeme { LexemeId = dto.word.LexemeId, LangTarget = dto.word.LangTarget, Lemma = dto.word.Lemma, CreatedBy = userId, CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow });
            Stamp(await Upsert(db.Words, dto.word.WordId, dto.word, db), userId);
            (item.SourceTable, item.SourceId) = ("Word", dto.word.WordId);
            Stamp(item, userId);
            await db.SaveChangesAsync();
            return Results.Ok(true);
        });

        // The editor's delete of a word or phrase: a tombstone that the other installs pull (LessonItemSyncService).
        api.MapPost("/lessonitems/delete", async (LessonItemDto dto, ClaimsPrincipal me, RemoteDbContext db) =>
        {
            var item = await db.LessonItems.Include(x => x.Lesson).FirstOrDefaultAsync(x => x.LessonItemUid == dto.LessonItemUid);
            if (item == null)
                return ApiHost.Error("No such lesson item.", StatusCodes.Status404NotFound);
            if (item.Lesson.CreatedBy != me.Identity.Name && item.Lesson.OwnerId != me.Identity.Name)
                return ApiHost.Error("Not your lesson.", StatusCodes.Status403Forbidden);
            item.IsToDelete = true;
            Stamp(item, me.Identity.Name);
            await db.SaveChangesAsync();
            return Results.Ok(true);
        });

        // The owner's delete: a tombstone that the other installs pull.
        api.MapPost("/lessons/delete/{lessonUid}", async (string lessonUid, ClaimsPrincipal me, RemoteDbContext db) =>
        {
            var lesson = await db.Lessons.FindAsync(lessonUid);
            if (lesson == null)
                return ApiHost.Error("No such lesson.", StatusCodes.Status404NotFound);
            if (lesson.CreatedBy != me.Identity.Name && lesson.OwnerId != me.Identity.Name)
                return ApiHost.Error("Not your lesson.", StatusCodes.Status403Forbidden);
            lesson.IsToDelete = true;
            Stamp(lesson, me.Identity.Name);
            await db.LessonItems.Where(x => x.LessonUid == lessonUid)
                .ExecuteUpdateAsync(s => s.SetProperty(x => x.IsToDelete, true).SetProperty(x => x.UpdatedAt, DateTime.UtcNow));
            await db.SaveChangesAsync();
            return Results.Ok(true);
        });

        // The app's lessonlikes route and 006's LessonApiClient route toggle the same like.
        Delegate toggleLike = async (string lessonUid, ClaimsPrincipal me, RemoteDbContext db) =>
        {
            var lesson = await db.Lessons.FindAsync(lessonUid);
            if (lesson == null)
                return ApiHost.Error("No such lesson.", StatusCodes.Status404NotFound);
            var like = await db.LessonLikes.FirstOrDefaultAsync(x => x.LessonUid == lessonUid && x.UserId == me.Identity.Name);
            if (like == null)
                db.LessonLikes.Add(new LessonLike { LessonUid = lessonUid, UserId = me.Identity.Name, CreatedAt = DateTime.UtcNow });
            else
                db.LessonLikes.Remove(like);
            await db.SaveChangesAsync();
            lesson.LikeCount = await db.LessonLikes.CountAsync(x => x.LessonUid == lessonUid);
            await db.SaveChangesAsync();
            return Results.Ok(new LessonLikeStatusDto(lessonUid, like == null, lesson.LikeCount));
        };
        api.MapPost("/lessonlikes/{lessonUid}/toggle", toggleLike);
        api.MapPost("/lessons/{lessonUid}/likes/toggle", toggleLike);

        // The body is the bare lesson uid as a JSON string.
        api.MapPost("/lessonlikes/status", async (HttpRequest request, ClaimsPrincipal me, RemoteDbContext db) =>
        {
            var lessonUid = await request.ReadFromJsonAsync<string>();
            return Results.Ok((await LikesAsync(db, me.Identity.Name, [lessonUid])).Single());
        });

        api.MapPost("/lessonlikes/status_batch", async (List<string> lessonUids, ClaimsPrincipal me, RemoteDbContext db)
            => Results.Ok(await LikesAsync(db, me.Identity.Name, lessonUids.Distinct().ToList())));

        // "Add to my library" and its undo: one link row per user and lesson (the app sends a new uid each time).
        api.MapPost("/userlessonlinks/add", async (UserLessonLinkDto dto, ClaimsPrincipal me, RemoteDbContext db) =>
        {
            if (await db.Lessons.FindAsync(dto.LessonUid) == null)
                return ApiHost.Error("No such lesson.", StatusCodes.Status404NotFound);
            await SetLinkAsync(db, me.Identity.Name, dto.LessonUid, dto.LinkUid, false);
            await db.SaveChangesAsync();
            return Results.Ok(true);
        });

        api.MapPost("/userlessonlinks/remove", async (UserLessonLinkDto dto, ClaimsPrincipal me, RemoteDbContext db) =>
        {
            if (!await db.UserLessonLinks.AnyAsync(x => x.UserId == me.Identity.Name && x.LessonUid == dto.LessonUid))
                return ApiHost.Error("Not in your library.", StatusCodes.Status404NotFound);
            await SetLinkAsync(db, me.Identity.Name, dto.LessonUid, dto.LinkUid, true);
            await db.SaveChangesAsync();
            return Results.Ok(true);
        });

        // One note per user and source row (the unique index on SourceTable, SourceUid, CreatedBy).
        api.MapPost("/usernotes/save", async (UserNoteDto dto, ClaimsPrincipal me, RemoteDbContext db) =>
        {
            var userId = me.Identity.Name;
            var note = await db.UserNotes.FirstOrDefaultAsync(x => x.SourceTable == dto.SourceTable && x.SourceUid == dto.SourceUid && x.CreatedBy == userId)
                ?? db.UserNotes.Add(new UserNote { NoteUid = dto.NoteUid ?? Guid.NewGuid().ToString(), CreatedBy = userId, CreatedAt = DateTime.UtcNow }).Entity;
            var uid = note.NoteUid;
            db.Entry(note).CurrentValues.SetValues(dto);
            note.NoteUid = uid;
            note.UserId = userId;
            note.LessonUid = NullIfEmpty(note.LessonUid);
            note.UpdatedBy = userId;
            note.UpdatedAt = DateTime.UtcNow;
            await db.SaveChangesAsync();
            return Results.Ok(true);
        });
    }

    private static async Task<List<LessonLikeStatusDto>> LikesAsync(RemoteDbContext db, string userId, List<string> lessonUids)
    {
        var counts = await db.LessonLikes.Where(x => lessonUids.Contains(x.LessonUid))
            .GroupBy(x => x.LessonUid)
            .Select(g => new { g.Key, Count = g.Count(), Mine = g.Any(x => x.UserId == userId) })
            .ToDictionaryAsync(x => x.Key);
        return lessonUids.Select(uid => counts.TryGetValue(uid, out var c)
            ? new LessonLikeStatusDto(uid, c.Mine, c.Count)
            : new LessonLikeStatusDto(uid, false, 0)).ToList();
    }

    private static async Task SetLinkAsync(RemoteDbContext db, string userId, string lessonUid, string linkUid, bool delete)
    {
        var link = await db.UserLessonLinks.FirstOrDefaultAsync(x => x.UserId == userId && x.LessonUid == lessonUid)
            ?? db.UserLessonLinks.Add(new UserLessonLink(linkUid ?? Guid.NewGuid().ToString(), userId, lessonUid, delete) { CreatedAt = DateTime.UtcNow }).Entity;
        link.IsToDelete = delete;
        link.UpdatedAt = DateTime.UtcNow;
    }

    /// <summary>The row with this key, new if absent, with the DTO's values by name.</summary>
    private static async Task<T> Upsert<T>(DbSet<T> set, string key, object dto, RemoteDbContext db) where T : class, new()
    {
        var row = await set.FindAsync(key);
        if (row == null)
        {
            // The values (the key among them) before it is tracked: a row is tracked by its key.
            row = new T();
            db.Entry(row).CurrentValues.SetValues(dto);
            set.Add(row);
            db.Entry(row).Property("CreatedAt").CurrentValue = DateTime.UtcNow;
        }
        else
            db.Entry(row).CurrentValues.SetValues(dto);
        return row;
    }

    private static void Stamp(object row, string userId)
    {
        dynamic r = row;
        r.UpdatedBy = userId;
        r.UpdatedAt = DateTime.UtcNow;
    }

    private static string NullIfEmpty(string s) => string.IsNullOrEmpty(s) ? null : s;
}
