// Part of the server stand-in: the user's language settings (reference api.md group B).
using System.Security.Claims;
using Microsoft.EntityFrameworkCore;
using Zalrator.Contracts.Shared;
using Zalrator.Data;
using Zalrator.Domain.Entities;

namespace ZalratorApi;

public static class LanguageRoutes
{
    public static void MapLanguageRoutes(this WebApplication app)
    {
        // One row per user and language; the app pushes the whole row (UserLanguageRepositoryWithSync).
        app.MapPost("/api/user-languages/upsert", async (UserLanguageDto dto, ClaimsPrincipal me, RemoteDbContext db) =>
        {
            var userId = me.Identity.Name;
            var row = await db.UserLanguages.FirstOrDefaultAsync(x => x.UserId == userId && x.Language == dto.Language);
            if (row == null)
                db.UserLanguages.Add(row = new UserLanguage { Uid = dto.Uid, UserId = userId, Language = dto.Language });
            row.IsTarget = dto.IsTarget;
            row.IsNative = dto.IsNative;
            row.IsGood = dto.IsGood;
            row.IsActive = dto.IsActive;
            row.IsToDelete = dto.IsToDelete;
            row.UpdatedAt = DateTime.SpecifyKind(dto.UpdatedAt, DateTimeKind.Utc);
            row.SyncedAt = DateTime.UtcNow;
            await db.SaveChangesAsync();
            return Results.Ok(true);
        }).RequireAuthorization();
    }
}
