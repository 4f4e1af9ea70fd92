// Part of the server stand-in: JWT access tokens carrying what the app's UserSession reads, and
// opaque refresh tokens kept hashed in RemoteDbContext.UserSessions.
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using Zalrator.Contracts.Shared;
using Zalrator.Data;
using Zalrator.Domain.Entities;
using Zalrator.Identity;

namespace ZalratorApi;

public sealed class Tokens
{
    private readonly SymmetricSecurityKey _key;
    private readonly string _issuer;
    private readonly TimeSpan _access, _refresh;
    private readonly string _adminEmail;

    public Tokens(IConfiguration cfg)
    {
        _key = new SymmetricSecurityKey(SHA256.HashData(Encoding.UTF8.GetBytes(cfg["Jwt:Key"])));
        _issuer = cfg["Jwt:Issuer"];
        _access = TimeSpan.FromMinutes(cfg.GetValue("Jwt:AccessMinutes", 60));
        _refresh = TimeSpan.FromDays(cfg.GetValue("Jwt:RefreshDays", 30));
        _adminEmail = cfg["AdminEmail"];
        Validation = new TokenValidationParameters
        {
            ValidIssuer = _issuer,
            ValidateAudience = false,
            IssuerSigningKey = _key,
            NameClaimType = JwtRegisteredClaimNames.Sub,
            RoleClaimType = "role",
        };
    }

    public TokenValidationParameters Validation { get; }

    public static AccountStatus StatusOf(AppUser user) =>
        string.IsNullOrEmpty(user.Email) ? AccountStatus.Anonymous
        : user.EmailConfirmed ? AccountStatus.Verified
        : AccountStatus.Pending;

    /// <summary>Issues a new token pair and records the refresh token's hash as a session.</summary>
    public async Task<AuthResponse> IssueAsync(RemoteDbContext db, UserManager<AppUser> users, AppUser user, string action, DeviceDto device = null)
    {
        // The account named in the settings is the admin.
        if (!string.IsNullOrEmpty(user.Email) && string.Equals(user.Email, _adminEmail, StringComparison.OrdinalIgnoreCase) && !await users.IsInRoleAsync(user, "Admin"))
            await users.AddToRoleAsync(user, "Admin");
        var roles = (await users.GetRolesAsync(user)).ToList();
        // A guest is an account without an e-mail; the app reads that from the role.
        if (string.IsNullOrEmpty(user.Email))
            roles.Add("Guest");
        var now = DateTimeOffset.UtcNow;
        var claims = new List<Claim>
        {
            new(JwtRegisteredClaimNames.Sub, user.Id),
            new(JwtRegisteredClaimNames.Email, user.Email ?? ""),
            new(JwtRegisteredClaimNames.Name, user.DisplayName ?? ""),
            new("account_status", StatusOf(user).ToString()),
        };
        claims.AddRange(roles.Select(r => new Claim("role", r)));
        var access = new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
        {
            Issuer = _issuer,
            Subject = new ClaimsIdentity(claims),
            IssuedAt = now.UtcDateTime,
            NotBefore = now.UtcDateTime,
            Expires = now.Add(_access).UtcDateTime,
            SigningCredentials = new SigningCredentials(_key, SecurityAlgorithms.HmacSha256),
        });

        var refresh = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
        db.UserSessions.Add(new UserSessionEntity
        {
            UserId = user.Id,
            Action = action,
            RefreshTokenHash = Hash(refresh),
            RefreshTokenExpiresAt = now.Add(_refresh),
            TokenVersionAtIssue = user.TokenVersion,
            DeviceName = device?.DeviceName,
            Platform = device?.Platform,
            AppVersion = device?.AppVersion,
        });
        await db.SaveChangesAsync();

        return new AuthResponse
        {
            AccessToken = access,
            RefreshToken = refresh,
            UserId = user.Id,
            UserName = user.UserName ?? "",
            Email = user.Email,
            DisplayName = user.DisplayName ?? "",
            Status = StatusOf(user),
            EmailVerified = user.EmailConfirmed,
            AccessTokenExpiresAt = now.Add(_access),
            RefreshTokenExpiresAt = now.Add(_refresh),
            Roles = roles.ToArray(),
        };
    }

    /// <summary>The live session a refresh token belongs to, or null; the token is single-use.</summary>
    public static async Task<UserSessionEntity> RedeemAsync(RemoteDbContext db, string refreshToken)
    {
        if (string.IsNullOrEmpty(refreshToken))
            return null;
        var hash = Hash(refreshToken);
        var session = await db.UserSessions.FirstOrDefaultAsync(s => s.RefreshTokenHash == hash);
        if (session == null || session.RevokedAt != null || session.RefreshTokenExpiresAt < DateTimeOffset.UtcNow)
            return null;
        session.RevokedAt = DateTimeOffset.UtcNow;
        session.RevokedReason = "rotated";
        return session;
    }

    public static string Hash(string secret) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(secret)));
}
