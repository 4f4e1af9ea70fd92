// Part of the server stand-in: a learner's own target chunks, translation and translated chunks of a
// lesson line. An override is kept per user in the user_*_override tables
// and handed to the user's other installs by the changes pull; the lesson's owner (or an editor)
// edits the line itself: its chunks and its translations.
using System.Security.Claims;
using Microsoft.EntityFrameworkCore;
using Zalrator.Contracts.Shared;
using Zalrator.Data;
using Zalrator.Domain.Entities;
using static Zalrator.Application.Extensions.LessonItemExtension;

namespace ZalratorApi;

public static class OverrideRoutes
{
    public static void MapOverrideRoutes(this WebApplication app)
    {
        var api = app.MapGroup("/api/lessonitemoverrides").RequireAuthorization();

        api.MapPost("/overrides", async (OverridesDto dto, ClaimsPrincipal me, RemoteDbContext db) =>
        {
            var userId = me.Identity.Name;
            var item = await db.LessonItems.Include(x => x.Lesson).FirstOrDefaultAsync(x => x.LessonItemUid == dto.ItemUid);
            if (item == null)
                return ApiHost.Error("No such lesson item.", StatusCodes.Status404NotFound);
            if (string.IsNullOrWhiteSpace(dto.Lang))
                return ApiHost.Error("No language.");
            var now = DateTime.UtcNow;

            if (dto.IsOverride)
            {
                var target = await db.UserTargetChunksOverrides.IgnoreQueryFilters().FirstOrDefaultAsync(x => x.UserId == userId && x.LessonItemUid == item.LessonItemUid)
                    ?? db.UserTargetChunksOverrides.Add(new UserTargetChunksOverride { UserId = userId, LessonItemUid = item.LessonItemUid }).Entity;
                target.LessonUid = item.LessonUid;
                target.TargetChunks = dto.TargetChunks.Text;
                (target.UpdatedAt, target.IsToDelete, target.DeletedAt) = (now, dto.TargetChunks.IsDeleted, dto.TargetChunks.IsDeleted ? now : null);

                var native = await db.UserNativeOverrides.FirstOrDefaultAsync(x => x.UserId == userId && x.LessonItemUid == item.LessonItemUid && x.TransLang == dto.Lang)
                    ?? db.UserNativeOverrides.Add(new UserNativeOverride { UserId = userId, LessonItemUid = item.LessonItemUid, TransLang = dto.Lang }).Entity;
                native.LessonUid = item.LessonUid;
                native.Native = dto.Native.Text;
                (native.UpdatedAt, native.IsToDelete) = (now, dto.Native.IsDeleted);

                var chunks = await db.UserNativeChunksOverrides.IgnoreQueryFilters().FirstOrDefaultAsync(x => x.UserId == userId && x.LessonItemUid == item.LessonItemUid && x.TransLang == dto.Lang)
                    ?? db.UserNativeChunksOverrides.Add(new UserNativeChunksOverride { UserId = userId, LessonItemUid = item.LessonItemUid, TransLang = dto.Lang }).Entity;
                chunks.LessonUid = item.LessonUid;
                chunks.NativeChunks = dto.NativeChunks.Text;
                (chunks.UpdatedAt, chunks.IsToDelete, chunks.DeletedAt) = (now, dto.NativeChunks.IsDeleted, dto.NativeChunks.IsDeleted ? now : null);
            }
            else
            {
                // The line itself: only its lesson's owner or an editor.
                var lesson = item.Lesson;
                if (item.CreatedBy != userId && lesson?.OwnerId != userId && lesson?.CreatedBy != userId && !me.IsInRole("Editor"))
                    return ApiHost.Error("Not your lesson.", StatusCodes.Status403Forbidden);
                item.TargetChunks = dto.TargetChunks.Text;
                (item.UpdatedBy, item.UpdatedAt) = (userId, now);
                await SetTranslationAsync(db, item, "Target", dto.Lang, dto.Native.Text, userId, now);
                await SetTranslationAsync(db, item, "TargetChunks", dto.Lang, dto.NativeChunks.Text, userId, now);
            }
            await db.SaveChangesAsync();
            return Results.Ok(true);
        });

        // The user's overrides of one lesson changed since the time given (all of them without one).
        api.MapGet("/changes", async (string lessonUid, DateTime? since, ClaimsPrincipal me, RemoteDbContext db) =>
        {
            var userId = me.Identity.Name;
            var after = since?.ToUniversalTime() ?? DateTime.MinValue;
            var list = new List<OverrideDto>();
            foreach (var o in await db.UserTargetChunksOverrides.Where(x => x.UserId == userId && x.LessonUid == lessonUid && x.UpdatedAt > after).ToListAsync())
                list.Add(OverrideFactories.CreateTargetChunks(userId, lessonUid, o.LessonItemUid, o.TargetChunks) with { UpdatedAt = o.UpdatedAt });
            foreach (var o in await db.UserNativeOverrides.Where(x => x.UserId == userId && x.LessonUid == lessonUid && !x.IsToDelete && x.UpdatedAt > after).ToListAsync())
                list.Add(OverrideFactories.CreateNative(userId, lessonUid, o.LessonItemUid, o.TransLang, o.Native) with { UpdatedAt = o.UpdatedAt });
            foreach (var o in await db.UserNativeChunksOverrides.Where(x => x.UserId == userId && x.LessonUid == lessonUid && x.UpdatedAt > after).ToListAsync())
                list.Add(OverrideFactories.CreateNativeChunks(userId, lessonUid, o.LessonItemUid, o.TransLang, o.NativeChunks) with { UpdatedAt = o.UpdatedAt });
            return Results.Ok(list);
        });
    }

    /// <summary>The line's translation of one field into one language, new when there is none.</summary>
    private static async Task SetTranslationAsync(RemoteDbContext db, LessonItem item, string field, string lang, string text, string userId, DateTime now)
    {
        var row = await db.Translations.FirstOrDefaultAsync(x => x.SourceTable == "LessonItem" && x.SourceField == field && x.SourceUid == item.LessonItemUid && x.TransLang == lang)
            ?? db.Translations.Add(new Translation
            {
                LessonUid = item.LessonUid, SourceTable = "LessonItem", SourceField = field, SourceUid = item.LessonItemUid,
                TransLang = lang, SourceLang = item.Lesson?.LangTarget ?? "", CreatedBy = userId, CreatedAt = now
            }).Entity;
        row.TranslationText = text ?? "";
        (row.UpdatedBy, row.UpdatedAt) = (userId, now);
    }
}
