// Part of the server stand-in: friends (their pull is in ChangesRoutes).
// A link is one row per pair; each action moves its status as the app's direct path does
// (FriendSyncService): accept → Accepted, reject → Rejected, cancel and remove → Cancelled,
// block → Blocked, unblock → None. The other party sees it on its next pull.
using System.Security.Claims;
using Microsoft.EntityFrameworkCore;
using Zalrator.Contracts.Shared;
using Zalrator.Data;
using Zalrator.Domain.Entities;

namespace ZalratorApi;

public static class FriendRoutes
{
    public static void MapFriendRoutes(this WebApplication app)
    {
        var friends = app.MapGroup("/api/friends").RequireAuthorization();

        friends.MapGet("/summary", async (string targetUserId, RemoteDbContext db) =>
        {
            var user = await db.AppUsers.FirstOrDefaultAsync(x => x.Id == targetUserId);
            return user == null
                ? ApiHost.Error("No such user.", StatusCodes.Status404NotFound)
                : Results.Ok(new FriendDto(user.Id, user.DisplayName, user.Email ?? "", user.TimeZoneId));
        });

        friends.MapGet("/list", async (ClaimsPrincipal me, RemoteDbContext db) =>
        {
            var userId = me.Identity.Name;
            var ids = await db.FriendLinks
                .Where(x => x.Status == FriendStatus.Accepted && !x.IsToDelete && (x.RequesterUserId == userId || x.AddresseeUserId == userId))
                .Select(x => x.RequesterUserId == userId ? x.AddresseeUserId : x.RequesterUserId).ToListAsync();
            return Results.Ok(await db.AppUsers.Where(x => ids.Contains(x.Id))
                .Select(x => new FriendDto(x.Id, x.DisplayName, x.Email ?? "", x.TimeZoneId)).ToListAsync());
        });

        friends.MapPost("/request", async (FriendLinkDto dto, ClaimsPrincipal me, RemoteDbContext db) =>
        {
            var userId = me.Identity.Name;
            if (dto.AddresseeUserId == userId || !await db.AppUsers.AnyAsync(x => x.Id == dto.AddresseeUserId))
                return ApiHost.Error("No such user to befriend.");
            var link = await db.FriendLinks.FirstOrDefaultAsync(x =>
                (x.RequesterUserId == userId && x.AddresseeUserId == dto.AddresseeUserId) || (x.RequesterUserId == dto.AddresseeUserId && x.AddresseeUserId == userId));
            if (link != null && link.Status is FriendStatus.Accepted or FriendStatus.Blocked)
                return ApiHost.Error($"There is already a link ({link.Status}).", StatusCodes.Status409Conflict);
            await KnowAsync(db, userId, dto.AddresseeUserId);
            if (link == null)
                db.FriendLinks.Add(link = new FriendLink { LinkUid = dto.LinkUid, RequesterUserId = userId, AddresseeUserId = dto.AddresseeUserId });
            else if (link.Status == FriendStatus.Pending && link.RequesterUserId == dto.AddresseeUserId)
                return await MoveAsync(db, link, FriendStatus.Accepted, userId);   // they asked first
            link.Status = FriendStatus.Pending;
            link.Note = dto.Note;
            link.RequestedAt = link.UpdatedAt = DateTime.UtcNow;
            link.IsToDelete = false;
            await db.SaveChangesAsync();
            return Results.Ok(true);
        });

        // Who may do what: the addressee answers, the requester cancels, either party removes or
        // blocks a friend, and only the one who blocked unblocks.
        void Action(string name, FriendStatus to, Func<FriendLink, string, bool> allowed) =>
            friends.MapPost($"/{name}/{{linkUid}}", async (string linkUid, ClaimsPrincipal me, RemoteDbContext db) =>
            {
                var userId = me.Identity.Name;
                // Block and unblock name the link too (the app passes its uid); a user id also works.
                var link = await db.FriendLinks.FirstOrDefaultAsync(x => x.LinkUid == linkUid
                    || ((x.RequesterUserId == userId && x.AddresseeUserId == linkUid) || (x.RequesterUserId == linkUid && x.AddresseeUserId == userId)));
                if (link == null || (link.RequesterUserId != userId && link.AddresseeUserId != userId))
                    return ApiHost.Error("No such friend link.", StatusCodes.Status404NotFound);
                return allowed(link, userId) ? await MoveAsync(db, link, to, userId) : ApiHost.Error($"Not allowed while {link.Status}.", StatusCodes.Status409Conflict);
            });
        Action("accept", FriendStatus.Accepted, (l, u) => l.Status == FriendStatus.Pending && l.AddresseeUserId == u);
        Action("reject", FriendStatus.Rejected, (l, u) => l.Status == FriendStatus.Pending && l.AddresseeUserId == u);
        Action("cancel", FriendStatus.Cancelled, (l, u) => l.Status == FriendStatus.Pending && l.RequesterUserId == u);
        Action("removefriend", FriendStatus.Cancelled, (l, _) => l.Status == FriendStatus.Accepted);
        Action("block", FriendStatus.Blocked, (l, _) => l.Status == FriendStatus.Accepted);
        Action("unblock", FriendStatus.None, (l, u) => l.Status == FriendStatus.Blocked && l.BlockedByUserId == u);
    }

    private static async Task<IResult> MoveAsync(RemoteDbContext db, FriendLink link, FriendStatus to, string userId)
    {
        var now = DateTime.UtcNow;
        if (to == FriendStatus.Blocked)
            (link.BlockedAt, link.BlockedByUserId) = (now, userId);
        else if (link.Status == FriendStatus.Pending)
            link.RespondedAt = now;
        link.Status = to;
        link.UpdatedAt = now;
        await db.SaveChangesAsync();
        return Results.Ok(true);
    }

    /// <summary>Links point at both users' friend rows (their public profile).</summary>
    private static async Task KnowAsync(RemoteDbContext db, params string[] userIds)
    {
        foreach (var user in await db.AppUsers.Where(x => userIds.Contains(x.Id)).ToListAsync())
        {
            var friend = await db.Friends.FirstOrDefaultAsync(x => x.UserId == user.Id);
            if (friend == null)
                db.Friends.Add(friend = new Friend { UserId = user.Id });
            friend.DisplayName = user.DisplayName;
            friend.Email = user.Email ?? "";
            friend.TimeZoneId = user.TimeZoneId;
            friend.UpdatedAt = DateTime.UtcNow;
        }
    }
}
