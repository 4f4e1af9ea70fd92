namespace RenraVel.Services.Api;

/// <summary>
/// The session as SessionStorage keeps it between runs: who the user is, the roles and account
/// status read from the access token, and both tokens with their expiries.
/// </summary>
public sealed class SessionSnapshot
{
    public string? UserId { get; set; }
    public string? Email { get; set; }
    public string? DisplayName { get; set; }
    /// <summary>
    /// An AccountStatus name, such as "Verified" or "anonymous"; read back case-insensitively.
    /// </summary>
    public string? AccountStatus { get; set; }
    public string[]? Roles { get; set; }

    public string? AccessToken { get; set; }
    public DateTimeOffset? AccessTokenExpiresAt { get; set; }
    public string? RefreshToken { get; set; }
    public DateTimeOffset? RefreshTokenExpiresAt { get; set; }

    public DateTimeOffset LastUpdatedAt { get; set; } = DateTimeOffset.UtcNow;
}
