// Part of the server stand-in: a member's profile, plan and credit ledger,
// read by My profile for the signed-in user and by the admin pages for anyone.
// Billing answers unpaid: a plan exists only where the database holds a subscription.
using System.Security.Claims;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Zalrator.Contracts.Shared;
using Zalrator.Data;
using Zalrator.Data.Remote;
using Zalrator.Domain.Entities;
using Zalrator.Identity;

namespace ZalratorApi;

public static class MemberRoutes
{
    public static void MapMemberRoutes(this WebApplication app)
    {
        var members = app.MapGroup("/api/admin/members").RequireAuthorization();

        members.MapGet("/{userId}/detail", async (string userId, int page, int pageSize, ClaimsPrincipal me, RemoteDbContext db, UserManager<AppUser> users) =>
        {
            if (userId != me.Identity.Name && !me.IsInRole("Admin"))
                return ApiHost.Error("Not your account.", StatusCodes.Status403Forbidden);
            var user = await users.FindByIdAsync(userId);
            if (user == null)
                return ApiHost.Error("No such member.", StatusCodes.Status404NotFound);
            return Results.Ok(await DetailAsync(db, users, user, page, pageSize));
        });

        members.MapGet("/subscriptions/history", async (ClaimsPrincipal me, RemoteDbContext db) =>
        {
            var userId = me.Identity.Name;
            var subscriptions = await db.UserSubscriptionHistories.Where(x => x.UserId == userId)
                .Select(x => new SubscriptionHistoryDto(x.Uid, x.PlanCode, x.PlanId ?? "", x.StartedAt, x.EndedAt, x.Status,
                    x.IsAutoRenew, x.PaymentProvider ?? "", x.PaymentTransactionId))
                .ToListAsync();
            var payments = await db.PaymentOrders.Where(x => x.UserId == userId)
                .Select(x => new PaymentOrderHistoryDto(x.OrderNo, x.PlanId, x.FinalAmount, x.Currency, x.Method, x.Status, x.CreatedAt, x.PaidAt))
                .ToListAsync();
            return Results.Ok(new MyProfileSubscriptionHistoryDto(subscriptions, payments));
        });

        // The web side the app opens with a one-time ticket (SubscriptionPage, InvitationPage): the
        // account's plan on /Billing, its invitation code on /Invitation.
        app.MapGet("/Account/SsoLogin", async (string ticket, string returnUrl, SsoTicketRepository tickets, RemoteDbContext db, UserManager<AppUser> users) =>
        {
            var found = await tickets.GetAsync(ticket ?? "");
            if (found == null || found.Consumed || found.ExpiresAt < DateTime.UtcNow)
                return Results.Content("<html><body><p>This sign-in link is invalid or has expired.</p></body></html>", "text/html", statusCode: 400);
            await tickets.ConsumeAsync(found);
            var user = await users.FindByIdAsync(found.UserId);
            var detail = await DetailAsync(db, users, user, 1, 0);
            var body = returnUrl == "/Invitation"
                ? $"<h1>Invite friends</h1><p>Your invitation code: {user.Id}</p><p>Friends invited: {await db.Invitations.CountAsync(x => x.InviterUserId == user.Id)}</p>"
                : $"<h1>Billing</h1><p>Plan: {detail.Subscription.PlanCode} (unpaid)</p><p>Credits: {detail.Credits.Balance:0}</p>";
            return Results.Content($"<html><body><p>Signed in as {System.Net.WebUtility.HtmlEncode(user.Email ?? user.DisplayName)}</p>{body}</body></html>", "text/html");
        });
    }

    /// <summary>The ledger summed per hour, day, week (from Monday) or month, newest first.</summary>
    private static async Task<List<CreditTransactionGroupDto>> GroupAsync(RemoteDbContext db, IQueryable<CreditTransaction> ledger, GroupByDate groupBy)
    {
        var rows = await ledger.Select(x => new
        {
            x.CreatedAt,
            x.Delta,
            Usage = db.AiUsageLogs.Where(u => u.Uid == x.ReferenceUid).Select(u => new { u.Cost, u.AuUsed }).FirstOrDefault(),
        }).ToListAsync();
        DateTime StartOf(DateTime t) => groupBy switch
        {
            GroupByDate.ByHour => t.Date.AddHours(t.Hour),
            GroupByDate.ByWeek => t.Date.AddDays(-(((int)t.DayOfWeek + 6) % 7)),
            GroupByDate.ByMonth => new DateTime(t.Year, t.Month, 1),
            _ => t.Date,
        };
        return rows.GroupBy(x => StartOf(x.CreatedAt.UtcDateTime)).OrderByDescending(g => g.Key).Select(g =>
        {
            var end = groupBy switch
            {
                GroupByDate.ByHour => g.Key.AddHours(1),
                GroupByDate.ByWeek => g.Key.AddDays(7),
                GroupByDate.ByMonth => g.Key.AddMonths(1),
                _ => g.Key.AddDays(1),
            };
            return new CreditTransactionGroupDto
            {
                Period = groupBy == GroupByDate.ByHour ? g.Key.ToString("yyyy-MM-dd HH:00") : groupBy == GroupByDate.ByMonth ? g.Key.ToString("yyyy-MM") : g.Key.ToString("yyyy-MM-dd"),
                Start = g.Key,
                End = end,
                SumCredits = g.Sum(x => x.Delta),
                SumCost = g.Sum(x => x.Usage?.Cost ?? 0),
                SumAuUsed = g.Sum(x => x.Usage?.AuUsed ?? 0),
                Count = g.Count(),
            };
        }).ToList();
    }

    /// <summary>The account, its current plan and one page of its credit ledger (newest first).</summary>
    public static async Task<MemberDetailDto> DetailAsync(RemoteDbContext db, UserManager<AppUser> users, AppUser user, int page, int pageSize,
        CreditSource source = CreditSource.None, GroupByDate groupBy = GroupByDate.None)
    {
        var now = DateTimeOffset.UtcNow;
        var sub = await db.UserSubscriptions.Where(x => x.UserId == user.Id && x.Status == SubscriptionStatus.Active && (x.EndedAt == null || x.EndedAt > now))
            .OrderByDescending(x => x.StartedAt).FirstOrDefaultAsync();
        var ledger = db.CreditTransactions.Where(x => x.UserId == user.Id && (source == CreditSource.None || x.Source == source));
        var rows = await ledger.OrderByDescending(x => x.CreatedAt)
            .Skip((Math.Max(page, 1) - 1) * pageSize).Take(pageSize)
            .Select(x => new CreditTransactionDto
            {
                TxnUid = x.TxnUid,
                ReferenceUid = x.ReferenceUid ?? "",
                Source = x.Source.ToString(),
                Delta = x.Delta,
                BalanceAfter = x.BalanceAfter,
                Reason = x.Reason ?? "",
                Note = x.Note ?? "",
                CreatedAt = x.CreatedAt,
                // A usage row's reference is its metering row.
                Cost = db.AiUsageLogs.Where(u => u.Uid == x.ReferenceUid).Select(u => (decimal?)u.Cost).FirstOrDefault(),
                AuUsed = db.AiUsageLogs.Where(u => u.Uid == x.ReferenceUid).Select(u => (decimal?)u.AuUsed).FirstOrDefault(),
            }).ToListAsync();

        var balance = (await db.UserCredits.FirstOrDefaultAsync(x => x.UserId == user.Id))?.CurrentCredits ?? 0;
        var added = await ledger.Where(x => x.Delta > 0).SumAsync(x => x.Delta);
        var used = -await ledger.Where(x => x.Delta < 0).SumAsync(x => x.Delta);
        var usage = db.AiUsageLogs.Where(x => x.UserId == user.Id);
        var credits = new CreditTransactionsInfoDto(balance, added, added - used, used,
            await usage.SumAsync(x => x.Cost), await usage.SumAsync(x => x.AuUsed), rows,
            groupBy == GroupByDate.None ? [] : await GroupAsync(db, ledger, groupBy));

        return new MemberDetailDto(user.Id, user.Email ?? "", user.DisplayName ?? "", user.EmailConfirmed,
            (await users.GetRolesAsync(user)).ToArray(), user.CreatedAt,
            new SubscriptionInfoDto(sub?.PlanCode ?? PlanResolver.Free, sub?.StartedAt, sub?.EndedAt, sub?.IsAutoRenew ?? false, sub?.PaymentProvider, sub?.ExternalSubId),
            credits);
    }
}
