// Part of the server stand-in: the account routes. Codes that the real
// server would mail are written to this server's log instead.
using System.Security.Claims;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Zalrator.Contracts.Shared;
using Zalrator.Data;
using Zalrator.Data.Remote;
using Zalrator.Identity;

namespace ZalratorApi;

public static class AccountRoutes
{
    public static void MapAccountRoutes(this WebApplication app)
    {
        var auth = app.MapGroup("/api/auth");

        auth.MapPost("/auto-register", async (AutoRegisterDto dto, Ctx c) =>
        {
            var user = NewUser(dto.RegisterSource);
            var created = await c.Users.CreateAsync(user);
            return created.Succeeded
                ? Results.Ok(await c.Tokens.IssueAsync(c.Db, c.Users, user, "auto-register", dto.DeviceInfo))
                : ApiHost.Error(Describe(created));
        });

        // A guest id that has since been registered answers with its e-mail and no tokens: the
        // app then asks for the password.
        auth.MapPost("/login-guest/{guestId}", async (string guestId, Ctx c) =>
        {
            var user = await c.Users.FindByIdAsync(guestId);
            if (user == null)
                return ApiHost.Error("Guest not found.", StatusCodes.Status404NotFound);
            if (!string.IsNullOrEmpty(user.Email))
                return Results.Ok(new AuthResponse { UserId = user.Id, Email = user.Email, Status = Tokens.StatusOf(user), EmailVerified = user.EmailConfirmed });
            return Results.Ok(await c.Tokens.IssueAsync(c.Db, c.Users, user, "login-guest"));
        });

        auth.MapPost("/register", async (RegisterDto dto, Ctx c) =>
        {
            if (string.IsNullOrWhiteSpace(dto.Email) || string.IsNullOrEmpty(dto.Password))
                return ApiHost.Error("E-mail and password are required.");
            var owner = await c.Users.FindByEmailAsync(dto.Email);
            if (owner != null && owner.Id != dto.UserId)
                return ApiHost.Error("This e-mail is already registered.", StatusCodes.Status409Conflict);

            var user = string.IsNullOrEmpty(dto.UserId) ? null : await c.Users.FindByIdAsync(dto.UserId);
            var isNew = user == null;
            user ??= NewUser(dto.RegisterSource);
            if (!isNew && await c.Users.HasPasswordAsync(user))
                return ApiHost.Error("This account is already registered.", StatusCodes.Status409Conflict);
            user.Email = dto.Email.Trim();
            user.EmailSource = "register";
            user.RegisteredAt = DateTimeOffset.UtcNow;
            if (string.IsNullOrEmpty(user.DisplayName) || user.DisplayName == GuestName)
                user.DisplayName = user.Email.Split('@')[0];

            var saved = isNew ? await c.Users.CreateAsync(user, dto.Password) : await c.Users.AddPasswordAsync(user, dto.Password);
            if (!saved.Succeeded)
                return ApiHost.Error(Describe(saved));
            await SendCodeAsync(c, user, confirm: true);
            // An invitation code is the inviter's user id (shown on the invitation page).
            if (!string.IsNullOrWhiteSpace(dto.InvitationCode) && await c.Users.FindByIdAsync(dto.InvitationCode.Trim()) is { } inviter)
            {
                c.Db.Invitations.Add(new Zalrator.Domain.Entities.Invitation { InvitationUid = Guid.NewGuid().ToString(), InviterUserId = inviter.Id, InviteeEmail = user.Email });
                await c.Db.SaveChangesAsync();
            }

            var tokens = await c.Tokens.IssueAsync(c.Db, c.Users, user, "register", dto.DeviceInfo);
            return ApiHost.Envelope(new RegisterResult
            {
                Success = true,
                UserId = user.Id,
                CallbackUrl = CallbackUrl(c, "confirm-email", user.Id),
                auth = tokens,
                Message = "A confirmation code was sent to your e-mail.",
                Action = "first-register",
            });
        });

        auth.MapPost("/login-email", async (LoginByEmailDto dto, Ctx c) =>
        {
            var user = await c.Users.FindByEmailAsync(dto.Email ?? "");
            if (user == null || !await c.Users.CheckPasswordAsync(user, dto.Password ?? ""))
                return ApiHost.Error("Invalid e-mail or password.");
            return Results.Ok(await c.Tokens.IssueAsync(c.Db, c.Users, user, "login-email", dto.DeviceInfo));
        });

        auth.MapPost("/refresh", (RefreshDto dto, Ctx c) => RefreshAsync(c, dto.RefreshToken, dto.DeviceInfo));
        // AuthRefreshClient (the 401 path) calls it without the api/ prefix.
        app.MapPost("/auth/refresh", (RefreshDto dto, Ctx c) => RefreshAsync(c, dto.RefreshToken, dto.DeviceInfo));

        auth.MapPost("/request-email-confirm", async (RequestEmailDto dto, ClaimsPrincipal me, Ctx c) =>
        {
            var user = await c.Users.FindByIdAsync(me.Identity.Name);
            if (user == null || !string.Equals(user.Email, dto.Email?.Trim(), StringComparison.OrdinalIgnoreCase))
                return ApiHost.Error("This e-mail is not the account's e-mail.");
            await SendCodeAsync(c, user, confirm: true);
            return ApiHost.Envelope(new { callbackUrl = CallbackUrl(c, "confirm-email", user.Id) }, "A confirmation code was sent.");
        }).RequireAuthorization();

        auth.MapPost("/confirm-email-code", async (ConfirmByCodeDto dto, Ctx c) =>
        {
            var user = await c.Users.FindByIdAsync(dto.UserId ?? "");
            if (user == null || !CodeMatches(user.EmailConfirmCodeHash, user.EmailConfirmCodeExpiresAt, dto.Code))
                return ApiHost.Error("The code is wrong or has expired.");
            user.EmailConfirmed = true;
            user.EmailConfirmCodeHash = null;
            user.EmailConfirmCodeExpiresAt = null;
            await c.Users.UpdateAsync(user);
            return Results.Ok(await c.Tokens.IssueAsync(c.Db, c.Users, user, "confirm-email"));
        });

        auth.MapPost("/forgot-password", async (ForgetPasswordDto dto, Ctx c) =>
        {
            var user = await c.Users.FindByEmailAsync(dto.Email ?? "");
            if (user == null)
                return ApiHost.Error("No account uses this e-mail.", StatusCodes.Status404NotFound);
            await SendCodeAsync(c, user, confirm: false);
            return ApiHost.Envelope(new { callbackUrl = CallbackUrl(c, "reset-password", user.Id) }, "A reset code was sent.");
        });

        auth.MapPost("/reset-password-code", async (ResetPasswordByCodeDto dto, Ctx c) =>
        {
            var user = await c.Users.FindByEmailAsync(dto.Email ?? "");
            if (user == null || !CodeMatches(user.PasswordResetCodeHash, user.PasswordResetCodeExpiresAt, dto.Code))
                return ApiHost.Error("The code is wrong or has expired.");
            // The mailed code already proved the owner, so the password is replaced directly.
            var check = await c.Users.PasswordValidators[0].ValidateAsync(c.Users, user, dto.NewPassword ?? "");
            if (!check.Succeeded)
                return ApiHost.Error(Describe(check));
            await c.Users.RemovePasswordAsync(user);
            await c.Users.AddPasswordAsync(user, dto.NewPassword);
            user.PasswordResetCodeHash = null;
            user.PasswordResetCodeExpiresAt = null;
            await c.Users.UpdateAsync(user);
            return Results.Ok(await c.Tokens.IssueAsync(c.Db, c.Users, user, "reset-password"));
        });

        auth.MapPost("/change-password", async (ChangePasswordDto dto, ClaimsPrincipal me, Ctx c) =>
        {
            var user = await c.Users.FindByIdAsync(me.Identity.Name);
            var changed = await c.Users.ChangePasswordAsync(user, dto.CurrentPassword ?? "", dto.NewPassword ?? "");
            if (!changed.Succeeded)
                return ApiHost.Error(Describe(changed));
            return Results.Ok(await c.Tokens.IssueAsync(c.Db, c.Users, user, "change-password", dto.DeviceInfo));
        }).RequireAuthorization();

        auth.MapPatch("/me/display-name", async (UpdateDisplayNameDto dto, ClaimsPrincipal me, Ctx c) =>
        {
            if (string.IsNullOrWhiteSpace(dto.DisplayName))
                return ApiHost.Error("The display name is empty.");
            var user = await c.Users.FindByIdAsync(me.Identity.Name);
            user.DisplayName = dto.DisplayName.Trim();
            user.UpdatedAt = DateTimeOffset.UtcNow;
            await c.Users.UpdateAsync(user);
            return Results.Ok(true);
        }).RequireAuthorization();

        auth.MapPost("/sso-ticket", async (ClaimsPrincipal me, SsoTicketRepository tickets) =>
        {
            var ticket = await tickets.CreateAsync(me.Identity.Name, TimeSpan.FromMinutes(2));
            return Results.Ok(new SsoTicketDto { Ticket = ticket.TicketId, ExpiresAt = ticket.ExpiresAt });
        }).RequireAuthorization();
    }

    private const string GuestName = "Guest";

    /// <summary>A new account: ids are at most 10 characters, as every user-owned table expects.</summary>
    public static AppUser NewUser(string registerSource)
    {
        var id = "U" + Convert.ToHexString(RandomNumberGenerator.GetBytes(5))[..9];
        return new AppUser
        {
            Id = id,
            UserName = id,
            DisplayName = GuestName,
            RegisterSource = string.IsNullOrEmpty(registerSource) ? "A" : registerSource[..1],
            EmailSource = "",
            Culture = "",
        };
    }

    private static async Task<IResult> RefreshAsync(Ctx c, string refreshToken, DeviceDto device)
    {
        var session = await Tokens.RedeemAsync(c.Db, refreshToken);
        var user = session == null ? null : await c.Users.FindByIdAsync(session.UserId);
        if (user == null || user.TokenVersion != session.TokenVersionAtIssue)
            return ApiHost.Error("The session has expired; please sign in again.", StatusCodes.Status401Unauthorized);
        return Results.Ok(await c.Tokens.IssueAsync(c.Db, c.Users, user, "refresh", device));
    }

    private static async Task SendCodeAsync(Ctx c, AppUser user, bool confirm)
    {
        var code = RandomNumberGenerator.GetInt32(0, 1_000_000).ToString("D6");
        var expires = DateTimeOffset.UtcNow.AddMinutes(30);
        if (confirm) { user.EmailConfirmCodeHash = Tokens.Hash(code); user.EmailConfirmCodeExpiresAt = expires; }
        else { user.PasswordResetCodeHash = Tokens.Hash(code); user.PasswordResetCodeExpiresAt = expires; }
        await c.Users.UpdateAsync(user);
        c.Log.LogInformation("Mail to {Email}: {Kind} code {Code}", user.Email, confirm ? "e-mail confirmation" : "password reset", code);
    }

    private static bool CodeMatches(string hash, DateTimeOffset? expiresAt, string code)
        => hash != null && expiresAt > DateTimeOffset.UtcNow && hash == Tokens.Hash((code ?? "").Trim());

    private static string CallbackUrl(Ctx c, string page, string userId)
        => $"{c.Http.Request.Scheme}://{c.Http.Request.Host}/account/{page}?userId={Uri.EscapeDataString(userId)}";

    private static string Describe(IdentityResult r) => string.Join(" ", r.Errors.Select(e => e.Description));
}

/// <summary>What the account routes share, resolved per request.</summary>
public sealed record Ctx(RemoteDbContext Db, UserManager<AppUser> Users, Tokens Tokens, ILogger<Ctx> Log, IHttpContextAccessor Accessor)
{
    public HttpContext Http => Accessor.HttpContext;
}
