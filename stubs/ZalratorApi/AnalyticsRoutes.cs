// Part of the server stand-in: the app's analytics events, kept in
// RemoteDbContext's analytics_event table.
using Zalrator.Contracts.Shared;
using Zalrator.Data;
using Zalrator.Domain.Entities;

namespace ZalratorApi;

public static class AnalyticsRoutes
{
    public static void MapAnalyticsRoutes(this WebApplication app)
    {
        app.MapPost("/api/analytics/track", async (AnalyticsEventDto dto, RemoteDbContext db) =>
        {
            if (string.IsNullOrWhiteSpace(dto.EventName))
                return ApiHost.Error("The event has no name.");
            db.Set<AnalyticsEvent>().Add(new AnalyticsEvent { EventName = dto.EventName, UserId = dto.UserId });
            await db.SaveChangesAsync();
            return Results.Ok(new TrackEventResponse(true));
        });
    }
}
