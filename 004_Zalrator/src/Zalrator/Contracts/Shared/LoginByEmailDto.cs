/*
 * Holds the email, password and device details for a login by email address.
 */
using Zalrator.Contracts.Shared;

namespace Zalrator.Contracts.Shared
{
    public record class LoginByEmailDto
    {
        public string Email { get; set; } = default!;
        public string Password { get; set; } = default!;
        public DeviceDto DeviceInfo { get; set; }
    }
}
