/*
 * Holds the user id, password and device details for a login by user id.
 */
using Zalrator.Contracts.Shared;
using Zalrator.Domain;

namespace Zalrator.Contracts.Shared
{
    public class LoginDto
    {
        public string UserId { get; set; } = default!;
        public string Password { get; set; } = default!;

        public DeviceDto DeviceInfo { get; set; }
    }
}
