// Part of the server stand-in: the credit balance. Billing answers unpaid,
// so a balance is whatever the user_credit table holds (0 for a new account).
using System.Security.Claims;
using Microsoft.EntityFrameworkCore;
using Zalrator.Data;

namespace ZalratorApi;

public static class CreditRoutes
{
    public static void MapCreditRoutes(this WebApplication app)
    {
        app.MapPost("/api/usercredit/{userId}/balance", async (string userId, ClaimsPrincipal me, RemoteDbContext db) =>
        {
            if (userId != me.Identity.Name && !me.IsInRole("Admin"))
                return ApiHost.Error("Not your account.", StatusCodes.Status403Forbidden);
            var credit = await db.UserCredits.FirstOrDefaultAsync(x => x.UserId == userId);
            return Results.Ok((int)Math.Floor(credit?.CurrentCredits ?? 0));
        }).RequireAuthorization();
    }
}
