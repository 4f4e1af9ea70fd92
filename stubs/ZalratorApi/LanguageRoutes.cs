// Part of the server stand-in: the language lists and the user's language settings.
// The lists come from the language table, filled from languages.json when empty.
using System.Security.Claims;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Zalrator.Contracts.Shared;
using Zalrator.Data;
using Zalrator.Domain.Entities;

namespace ZalratorApi;

public static class LanguageRoutes
{
    public static void MapLanguageRoutes(this WebApplication app)
    {
        using (var scope = app.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<RemoteDbContext>();
            if (!db.Languages.Any())
            {
                var rows = JsonSerializer.Deserialize<List<Language>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "languages.json")));
                db.Languages.AddRange(rows);
                db.SaveChanges();
            }
        }

        app.MapGet("/api/languages/apps/{displayLang}", (string displayLang, RemoteDbContext db) => List(db, displayLang, x => x.IsAppSelectable));
        app.MapGet("/api/languages/targets/{displayLang}", (string displayLang, RemoteDbContext db) => List(db, displayLang, x => x.IsTargetSelectable));
        app.MapGet("/api/languages/natives/{displayLang}", (string displayLang, RemoteDbContext db) => List(db, displayLang, x => x.IsNativeSelectable));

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

    /// <summary>The selectable languages named in the display language (English when it has no names).</summary>
    private static async Task<IResult> List(RemoteDbContext db, string displayLang, System.Linq.Expressions.Expression<Func<Language, bool>> selectable)
    {
        var display = await db.Languages.AnyAsync(x => x.DisplayCode == displayLang) ? displayLang : "en";
        var items = await db.Languages.Where(x => x.DisplayCode == display && x.IsEnabled && !x.IsToDelete)
            .Where(selectable)
            .OrderBy(x => x.SortOrder)
            .Select(x => new { code = x.Code, display = x.Display })
            .ToListAsync();
        return Results.Ok(items);
    }
}
