/*
 * Sign-in data types: client credential options, optional tokens with expiry, a pending link
 * record, an access and refresh token pair with expiries, and a mutable user-info class.
 */
namespace Zalrator.Contracts.Shared
{
    // Configuration: Google client credentials
    public sealed class GoogleOAuthOptions
    {
        /// <summary>
        /// Both credentials start as empty strings, so an unset value reads as empty rather than
        /// null.
        /// </summary>
        public string ClientId { get; set; } = "";
        public string ClientSecret { get; set; } = "";
    }

    public record GoogleTokens(
        string? AccessToken,
        string? RefreshToken,
        DateTimeOffset? ExpiresAt);

    public record PendingLink(
        string Provider,
        string? GoogleId,
        string? Email);

    public record JwtPair(
        string AccessToken,
        DateTimeOffset AccessExpiresAt,
        string RefreshToken,
        DateTimeOffset RefreshExpiresAt);

    public class GoogleUserInfo
    {
        public string GoogleId { get; set; }
        public string Email { get; set; }
        public string DisplayName { get; set; }
        /// <summary>
        /// This is the only user-info property declared nullable, so it may be left absent.
        /// </summary>
        public string? InvitationCode { get; set; }
    }
}
