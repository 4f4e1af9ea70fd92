// Part of the server stand-in: the admin's member search, member detail, roles and point
// adjustment. Only the Admin role may call them; the account
// whose e-mail is AdminEmail in the settings gets that role when it signs in.
using System.Security.Claims;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Zalrator.Contracts.Shared;
using Zalrator.Data;
using Zalrator.Domain.Entities;
using Zalrator.Identity;

namespace ZalratorApi;

public static class AdminRoutes
{
    /// <summary>The roles the app knows (UserSession); Guest is given by the token, not stored.</summary>
    private static readonly string[] SystemRoles = ["Admin", "Editor"];

    public record RoleChange(string Role, bool Assign);
    public record PointsChange(int Delta, string Reason, string Notes);

    public static void MapAdminRoutes(this WebApplication app)
    {
        using (var scope = app.Services.CreateScope())
        {
            var roles = scope.ServiceProvider.GetRequiredService<RoleManager<AppRole>>();
            foreach (var name in SystemRoles)
                if (!roles.RoleExistsAsync(name).GetAwaiter().GetResult())
                    roles.CreateAsync(new AppRole { Name = name, IsSystem = true }).GetAwaiter().GetResult();
        }

        var admin = app.MapGroup("/api").RequireAuthorization(p => p.RequireRole("Admin"));

        admin.MapGet("/admin/members", async (string keyword, int page, int pageSize, RemoteDbContext db, UserManager<AppUser> users) =>
        {
            var found = db.AppUsers.AsQueryable();
            if (!string.IsNullOrWhiteSpace(keyword))
            {
                var like = $"%{keyword.Trim()}%";
                found = found.Where(x => EF.Functions.ILike(x.Email, like) || EF.Functions.ILike(x.DisplayName, like) || x.Id == keyword.Trim());
            }
            // One more than a page tells whether there are more.
            var list = await found.OrderByDescending(x => x.CreatedAt).Skip((Math.Max(page, 1) - 1) * pageSize).Take(pageSize + 1).ToListAsync();
            var items = new List<MemberListItemDto>();
            foreach (var user in list.Take(pageSize))
            {
                var d = await MemberRoutes.DetailAsync(db, users, user, 1, 0);
                items.Add(new MemberListItemDto(user.Id, d.Email, d.DisplayName, d.EmailConfirmed, d.CreatedAt, d.Roles,
                    d.Subscription.PlanCode, d.Subscription.EndsAt, d.Credits.Balance, d.Credits.TotalCredits, d.Credits.TotalAuUsed, d.Credits.TotalCost));
            }
            return Results.Ok(new MembersSearchResponse { Items = items, HasMore = list.Count > pageSize });
        });

        admin.MapGet("/admin/members/{userId}/admin_detail", async (string userId, int page, int pageSize, GroupByDate groupBy, CreditSource source,
            RemoteDbContext db, UserManager<AppUser> users) =>
        {
            var user = await users.FindByIdAsync(userId);
            return user == null
                ? ApiHost.Error("No such member.", StatusCodes.Status404NotFound)
                : Results.Ok(await MemberRoutes.DetailAsync(db, users, user, page, pageSize, source, groupBy));
        });

        admin.MapGet("/admin/roles", (RoleManager<AppRole> roles) =>
            Results.Ok(roles.Roles.OrderBy(x => x.Name).Select(x => new { x.Name, x.IsSystem }).ToList()));

        admin.MapPatch("/admin/users/{userId}/roles", async (string userId, RoleChange change, UserManager<AppUser> users) =>
        {
            var user = await users.FindByIdAsync(userId);
            if (user == null)
                return ApiHost.Error("No such member.", StatusCodes.Status404NotFound);
            var done = change.Assign ? await users.AddToRoleAsync(user, change.Role) : await users.RemoveFromRoleAsync(user, change.Role);
            return done.Succeeded ? Results.Ok(new { userId, roles = await users.GetRolesAsync(user) }) : ApiHost.Error(string.Join(" ", done.Errors.Select(e => e.Description)));
        });

        admin.MapPost("/usercredit/{userId}/adjust", async (string userId, PointsChange change, ClaimsPrincipal me, RemoteDbContext db) =>
        {
            if (change.Delta == 0 || string.IsNullOrWhiteSpace(change.Reason))
                return ApiHost.Error("A non-zero amount and a reason are required.");
            if (!await db.AppUsers.AnyAsync(x => x.Id == userId))
                return ApiHost.Error("No such member.", StatusCodes.Status404NotFound);
            var credit = await db.UserCredits.FirstOrDefaultAsync(x => x.UserId == userId);
            if (credit == null)
                db.UserCredits.Add(credit = new UserCredit { UserId = userId });
            credit.CurrentCredits += change.Delta;
            credit.UpdatedAt = DateTimeOffset.UtcNow;
            db.CreditTransactions.Add(new CreditTransaction
            {
                TxnUid = Guid.NewGuid().ToString(),
                UserId = userId,
                Delta = change.Delta,
                BalanceAfter = credit.CurrentCredits,
                Source = change.Delta > 0 ? CreditSource.AdminGrant : CreditSource.Adjustment,
                Reason = change.Reason.Trim(),
                Note = change.Notes ?? $"by {me.Identity.Name}",
            });
            await db.SaveChangesAsync();
            return Results.Ok(new { userId, balance = credit.CurrentCredits });
        });
    }
}
