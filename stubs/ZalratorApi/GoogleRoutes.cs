// Part of the server stand-in: Google sign-in is an outside sign-in service, so it is a plain
// stand-in. `start` opens a flow whose URL is a page of this server where the person types the
// Google e-mail they would choose; `wait` answers 204 until that page is sent, then the result.
using System.Net;
using System.Security.Claims;
using System.Text.Json;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;
using Zalrator.Identity;

namespace ZalratorApi;

public static class GoogleRoutes
{
    private static readonly string[] Modes = ["login", "signup", "link"];

    public static void MapGoogleRoutes(this WebApplication app)
    {
        var google = app.MapGroup("/api/auth/external/google");

        google.MapPost("/{mode}/start", async (string mode, HttpContext http, ClaimsPrincipal me, Ctx c) =>
        {
            if (!Modes.Contains(mode))
                return ApiHost.Error("Unknown flow.", StatusCodes.Status404NotFound);
            var body = http.Request.ContentLength > 0 ? await http.Request.ReadFromJsonAsync<StartSignupRequest>() : null;
            var userId = me.Identity?.IsAuthenticated == true ? me.Identity.Name : null;
            if (mode == "link" && userId == null)
                return ApiHost.Error("Sign in first.", StatusCodes.Status401Unauthorized);

            var flow = new OauthFlowSession { SessionId = Guid.NewGuid().ToString("N"), Provider = "Google:" + mode, UserId = userId, InvitationCode = body?.InvitationCode ?? "" };
            c.Db.OauthFlowSessions.Add(flow);
            await c.Db.SaveChangesAsync();
            return Results.Ok(new StartResponse { SessionId = flow.SessionId, Url = $"{http.Request.Scheme}://{http.Request.Host}/google/consent?sessionId={flow.SessionId}" });
        });

        google.MapGet("/{mode}/wait", async (string mode, string sessionId, Ctx c) =>
        {
            var flow = await c.Db.OauthFlowSessions.AsNoTracking().FirstOrDefaultAsync(f => f.SessionId == sessionId && f.Provider == "Google:" + mode);
            if (flow == null)
                return Results.Json(GoogleAuthResult.Failed("Unknown sign-in session.", sessionId), statusCode: StatusCodes.Status404NotFound);
            if (flow.Status == "Pending")
                return flow.ExpiresAt < DateTimeOffset.UtcNow ? Results.Ok(GoogleAuthResult.Failed("The sign-in timed out.", sessionId)) : Results.NoContent();
            return Results.Content(flow.ResultJson, "application/json");
        });

        app.MapGet("/google/consent", (string sessionId) => Results.Content($"""
            <!doctype html><html><body><h1>Sign in with Google (stand-in)</h1>
            <form method="post" action="/google/consent">
            <input type="hidden" name="sessionId" value="{WebUtility.HtmlEncode(sessionId)}">
            <p><label>Google e-mail <input name="email" type="email" required></label></p>
            <p><label>Name <input name="name"></label></p>
            <button type="submit">Continue</button></form></body></html>
            """, "text/html"));

        app.MapPost("/google/consent", async (HttpContext http, Ctx c) =>
        {
            var form = await http.Request.ReadFormAsync();
            var flow = await c.Db.OauthFlowSessions.FirstOrDefaultAsync(f => f.SessionId == form["sessionId"].ToString() && f.Status == "Pending");
            if (flow == null)
                return Results.Content("<p>This sign-in has ended.</p>", "text/html");
            var email = form["email"].ToString().Trim();
            // The Google id is built here from the lower-cased e-mail typed on the form, and any
            // typed e-mail is accepted without a password. Google itself signs the person in and
            // gives each account its own fixed id, which is not made from the e-mail.
            var info = new GoogleUserInfo { GoogleId = "g-" + Tokens.Hash(email.ToLowerInvariant())[..16], Email = email, DisplayName = string.IsNullOrWhiteSpace(form["name"]) ? email.Split('@')[0] : form["name"].ToString().Trim(), InvitationCode = flow.InvitationCode };

            var result = await CompleteAsync(c, flow, info);
            flow.Status = result.Status.ToString();
            flow.UserId = result.UserId ?? flow.UserId;
            flow.ResultJson = JsonSerializer.Serialize(result, JsonSerializerOptions.Web);
            flow.UpdatedAt = DateTimeOffset.UtcNow;
            await c.Db.SaveChangesAsync();
            return Results.Content($"<p>{WebUtility.HtmlEncode(result.Message ?? result.Status.ToString())}. You can return to the app.</p>", "text/html");
        });
    }

    private static async Task<GoogleAuthResult> CompleteAsync(Ctx c, OauthFlowSession flow, GoogleUserInfo info)
    {
        var linked = await c.Users.Users.FirstOrDefaultAsync(u => u.GoogleId == info.GoogleId);
        var byEmail = await c.Users.FindByEmailAsync(info.Email);
        switch (flow.Provider)
        {
            case "Google:login":
                if (linked != null)
                    return await SignedInAsync(c, flow, linked, "Signed in with Google", info);
                return byEmail != null ? GoogleAuthResult.EmailExistsNeedLink(info, byEmail.Id) : GoogleAuthResult.NotRegistered(info);

            case "Google:signup":
                if (linked != null)
                    return GoogleAuthResult.GoogleAlreadyLinked(info);
                if (byEmail != null)
                    return GoogleAuthResult.EmailExistsNeedLink(info, byEmail.Id);
                var user = AccountRoutes.NewUser("G");
                user.Email = info.Email;
                user.EmailConfirmed = true;
                user.EmailSource = "google";
                user.DisplayName = info.DisplayName;
                user.RegisteredAt = DateTimeOffset.UtcNow;
                Link(user, info);
                var created = await c.Users.CreateAsync(user);
                return created.Succeeded
                    ? await SignedInAsync(c, flow, user, "Registered with Google", info)
                    : GoogleAuthResult.Failed(string.Join(" ", created.Errors.Select(e => e.Description)), flow.SessionId);

            default: // link
                if (linked != null && linked.Id != flow.UserId)
                    return GoogleAuthResult.GoogleAlreadyLinked(info);
                var me = await c.Users.FindByIdAsync(flow.UserId);
                Link(me, info);
                await c.Users.UpdateAsync(me);
                return await SignedInAsync(c, flow, me, "Google account linked", info);
        }
    }

    private static void Link(AppUser user, GoogleUserInfo info)
    {
        user.GoogleId = info.GoogleId;
        user.GoogleEmail = info.Email;
        user.IsGoogleLinked = true;
        user.GoogleLinkedAt = DateTimeOffset.UtcNow;
    }

    private static async Task<GoogleAuthResult> SignedInAsync(Ctx c, OauthFlowSession flow, AppUser user, string message, GoogleUserInfo info)
    {
        user.LastGoogleLoginAt = DateTimeOffset.UtcNow;
        await c.Users.UpdateAsync(user);
        var t = await c.Tokens.IssueAsync(c.Db, c.Users, user, flow.Provider);
        return GoogleAuthResult.Success(flow.SessionId, user.Id, message, info, t.AccessToken, t.AccessTokenExpiresAt, t.RefreshToken, t.RefreshTokenExpiresAt);
    }
}
