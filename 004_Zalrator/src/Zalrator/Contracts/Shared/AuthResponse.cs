/*
 * Describes an authentication response: access and refresh tokens with their expiry times, user
 * identity, account status, email verification and roles.
 */
using Zalrator.Contracts.Shared;

namespace Zalrator.Contracts.Shared;

public record AuthResponse
{
    /// <summary>
    /// Strings and Roles default to empty rather than null when the producer leaves them unset.
    /// </summary>
    public string AccessToken { get; init; } = string.Empty;
    public string RefreshToken { get; init; } = string.Empty;

    public string UserId { get; init; } = string.Empty;
    public string UserName { get; init; } = string.Empty;
    public string Email { get; init; } = string.Empty;
    public string DisplayName { get; init; } = string.Empty;

    public AccountStatus Status { get; init; }
    public bool EmailVerified { get; init; }

    public DateTimeOffset RefreshTokenExpiresAt { get; set; }
    public DateTimeOffset AccessTokenExpiresAt { get; set; }

    public string[] Roles { get; init; } = [];
}
