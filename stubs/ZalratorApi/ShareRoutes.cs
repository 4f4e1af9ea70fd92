// Part of the server stand-in: sharing a lesson with a friend (its pull
// is in ChangesRoutes). One row per lesson and target (the unique index); unsharing marks it
// deleted, so that both parties' next pull hands the change on. The lesson pulls give a target
// the lessons shared with them.
using System.Security.Claims;
using Microsoft.EntityFrameworkCore;
using Zalrator.Contracts.Shared;
using Zalrator.Data;
using Zalrator.Domain.Entities;

namespace ZalratorApi;

public static class ShareRoutes
{
    public static void MapShareRoutes(this WebApplication app)
    {
        var shares = app.MapGroup("/api/lessonshares").RequireAuthorization();

        // Only the lesson's owner shares it, and only with a known user (a friend's profile row).
        shares.MapPost("/share", async (LessonShareDto dto, ClaimsPrincipal me, RemoteDbContext db) =>
        {
            var userId = me.Identity.Name;
            var lesson = await db.Lessons.FindAsync(dto.LessonUid ?? "");
            if (lesson == null)
                return ApiHost.Error("No such lesson.", StatusCodes.Status404NotFound);
            if (lesson.OwnerId != userId && lesson.CreatedBy != userId)
                return ApiHost.Error("Not your lesson.", StatusCodes.Status403Forbidden);
            if (dto.TargetUserId == userId || !await db.Friends.AnyAsync(x => x.UserId == dto.TargetUserId))
                return ApiHost.Error("No such user to share with.");
            var share = await db.LessonShares.FirstOrDefaultAsync(x => x.LessonUid == dto.LessonUid && x.TargetUserId == dto.TargetUserId)
                ?? db.LessonShares.Add(new LessonShare { ShareUid = dto.ShareUid ?? Guid.NewGuid().ToString(), LessonUid = dto.LessonUid, TargetUserId = dto.TargetUserId, CreatedAt = DateTime.UtcNow }).Entity;
            share.OwnerUserId = userId;
            share.IsToDelete = false;
            share.UpdatedAt = DateTime.UtcNow;
            await db.SaveChangesAsync();
            return Results.Ok(true);
        });

        shares.MapPost("/unshare", async (LessonShareDto dto, ClaimsPrincipal me, RemoteDbContext db) =>
        {
            var share = await db.LessonShares.FirstOrDefaultAsync(x => x.LessonUid == dto.LessonUid && x.TargetUserId == dto.TargetUserId && x.OwnerUserId == me.Identity.Name);
            if (share == null)
                return ApiHost.Error("No such share.", StatusCodes.Status404NotFound);
            share.IsToDelete = true;
            share.UpdatedAt = DateTime.UtcNow;
            await db.SaveChangesAsync();
            return Results.Ok(true);
        });
    }
}
