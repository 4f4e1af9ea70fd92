/*
 * Data carriers for an authenticated user. AppUserDto holds identity and device fields,
 * AuthResultDto adds a token and can be built from an AppUserDto, and AuthResult reports whether
 * authentication succeeded along with optional access and refresh tokens.
 */
using Zalrator.Contracts.Shared;
using Zalrator.Domain;

namespace Zalrator.Contracts.Shared
{
    public class AppUserDto
    {
        public string UserId { get; set; }
        public string Email { get; set; }
        public string DisplayName { get; set; }
        public DeviceDto DeviceInfo { get; set; }
    }

    public class AuthResultDto
    {
        public string Token { get; set; }
        public string UserId { get; set; }
        public string Email { get; set; }
        public string DisplayName { get; set; }
        public AuthResultDto() { }
        /// <summary>
        /// Copies the id, email and display name from user, but not DeviceInfo, which stays null; a
        /// null user throws when its fields are read.
        /// </summary>
        public AuthResultDto(AppUserDto user, string token)
        {
            this.UserId = user.UserId;
            this.Email = user.Email;
            this.DisplayName = user.DisplayName;
            this.Token = token;
        }
        public DeviceDto DeviceInfo { get; set; }
    }

    public record AuthResult(
        bool IsAuthenticated,
        string? AccessToken,
        string? RefreshToken
    );

}
