using System.Security.Claims;
using Microsoft.IdentityModel.JsonWebTokens;
using RenraVel.Helpers;
using RenraVel.Services.Api;

namespace RenraVel.Models;

/// <summary>
/// The signed-in user of this app run. Who the user is (id, e-mail, roles, account status) is read
/// from the claims of the access token; SetTokens also keeps the session in SessionStorage so it
/// can be restored offline.
/// </summary>
public sealed class UserSession
{
    public static UserSession Instance { get; } = new();

    /// <summary>
    /// The user id claim is tried in this order, as ClaimsPrincipalExtensions.TryGetUserId does on
    /// the server side ("nameid" is the short JWT name of NameIdentifier).
    /// </summary>
    private static readonly string[] UserIdClaimTypes = { ClaimTypes.NameIdentifier, "nameid", "sub", "uid" };
    private static readonly string[] EmailClaimTypes = { ClaimTypes.Email, "email" };
    private static readonly string[] RoleClaimTypes = { ClaimTypes.Role, "role", "roles" };
    /// <summary>
    /// Holds an AccountStatus name, such as "Verified"; a token without it counts as "pending",
    /// the same default SessionStorage uses.
    /// </summary>
    private const string AccountStatusClaimType = "account_status";

    private const string RoleAdmin = "Admin";
    private const string RoleEditor = "Editor";
    private const string RoleGuest = "Guest";

    private string[] _roles = Array.Empty<string>();

    private UserSession() { }

    public string? UserId { get; set; }
    public string? Email { get; private set; }
    public string? DisplayName { get; private set; }
    public string? AccessToken { get; private set; }
    public string? RefreshToken { get; private set; }

    /// <summary>
    /// An AccountStatus name; callers parse it with Enum.Parse ignoring case.
    /// </summary>
    public string AccountStatus { get; private set; } = "anonymous";

    public WebMode WebMode { get; set; } = WebMode.None;

    /// <summary>
    /// Owner of the data written from now on; null for editors, whose data is not split by owner.
    /// </summary>
    public string? OwnerId { get; set; }

    /// <summary>
    /// Cached credit balance; 0 until the first balance call fills it.
    /// </summary>
    public int Balance { get; set; }

    public bool IsAdmin => HasRole(RoleAdmin);
    public bool IsEditor => HasRole(RoleEditor);
    public bool IsGuest => HasRole(RoleGuest);
    public bool IsLoggedIn => !string.IsNullOrEmpty(AccessToken);

    /// <summary>
    /// The user's roles for display, e.g. "Admin,Editor".
    /// </summary>
    public string IdentityStatus => string.Join(",", _roles);

    /// <summary>
    /// Takes the new tokens, reads the user from the access token's claims, marks the session
    /// online (the tokens have just come from the server) and saves the session snapshot.
    /// </summary>
    public async Task SetTokens(string accessToken, string refreshToken, string displayName, DateTimeOffset accessExpiresAt)
    {
        var claims = ReadClaims(accessToken);

        AccessToken = accessToken;
        RefreshToken = refreshToken;
        DisplayName = displayName;
        UserId = FirstClaim(claims, UserIdClaimTypes);
        Email = FirstClaim(claims, EmailClaimTypes);
        _roles = claims
            .Where(c => RoleClaimTypes.Contains(c.Type) && !string.IsNullOrWhiteSpace(c.Value))
            .Select(c => c.Value)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();
        var status = FirstClaim(claims, AccountStatusClaimType);
        AccountStatus = string.IsNullOrWhiteSpace(status) ? "pending" : status;
        WebMode = WebMode.Online;

        await SessionStorage.SaveSnapshotAsync(new SessionSnapshot
        {
            UserId = UserId,
            Email = Email,
            DisplayName = DisplayName,
            AccountStatus = AccountStatus,
            Roles = _roles,
            AccessToken = AccessToken,
            AccessTokenExpiresAt = accessExpiresAt,
            RefreshToken = RefreshToken,
            LastUpdatedAt = DateTimeOffset.UtcNow
        });
    }

    /// <summary>
    /// Puts a stored snapshot back into the session as it was saved; the token is not read again.
    /// </summary>
    public void SetFromSnapshot(SessionSnapshot snapshot, WebMode webMode)
    {
        UserId = snapshot.UserId;
        Email = snapshot.Email;
        DisplayName = snapshot.DisplayName;
        AccountStatus = string.IsNullOrWhiteSpace(snapshot.AccountStatus) ? "anonymous" : snapshot.AccountStatus;
        _roles = snapshot.Roles ?? Array.Empty<string>();
        AccessToken = snapshot.AccessToken;
        RefreshToken = snapshot.RefreshToken;
        WebMode = webMode;
    }

    /// <summary>
    /// Forgets the user in memory; the stored snapshot is left as it is.
    /// </summary>
    public Task ClearAsync()
    {
        UserId = null;
        Email = null;
        DisplayName = null;
        AccessToken = null;
        RefreshToken = null;
        AccountStatus = "anonymous";
        _roles = Array.Empty<string>();
        OwnerId = null;
        Balance = 0;
        WebMode = WebMode.None;
        return Task.CompletedTask;
    }

    private bool HasRole(string role) => _roles.Contains(role, StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Reads the claims of a JWT without validating it (the server does that); a token that is
    /// empty or not a JWT gives no claims.
    /// </summary>
    private static List<Claim> ReadClaims(string? token)
    {
        if (string.IsNullOrWhiteSpace(token))
            return new List<Claim>();

        try
        {
            return new JsonWebTokenHandler().ReadJsonWebToken(token).Claims.ToList();
        }
        catch (Exception ex)
        {
            LogHelper.Error($"UserSession: access token is not a readable JWT: {ex.Message}");
            return new List<Claim>();
        }
    }

    private static string? FirstClaim(List<Claim> claims, params string[] types)
    {
        foreach (var type in types)
        {
            var value = claims.FirstOrDefault(c => c.Type == type)?.Value;
            if (!string.IsNullOrWhiteSpace(value))
                return value;
        }
        return null;
    }
}
