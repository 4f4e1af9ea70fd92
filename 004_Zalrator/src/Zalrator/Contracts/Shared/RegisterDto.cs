/*
 * Defines the registration input, its outcome and an error reply. RegisterResult can embed an
 * AuthResponse, and both RegisterResult and ErrorEnvelope carry an Action string.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Zalrator.Contracts.Shared;

public class RegisterDto
{
    /// <summary>
    /// Model validation rejects a missing or malformed email; no other field here has validation
    /// attributes.
    /// </summary>
    [Required]
    [EmailAddress]
    public string Email { get; set; } = default!;

    public string UserId { get; set; } = default!;

    public string Password { get; set; } = default!;

    /// <summary>
    /// Falls back to "A" when the client omits the source.
    /// </summary>
    public string RegisterSource { get; set; } = "A";

    public string InvitationCode { get; set; }

    public DeviceDto DeviceInfo { get; set; }
}

public sealed class RegisterResult
{
    public bool Success { get; set; }
    public string UserId { get; set; }

    /// <summary>
    /// These JSON names are fixed by attribute, while Success, UserId and Message follow the
    /// serializer's naming policy.
    /// </summary>
    [JsonPropertyName("callbackUrl")]
    public string CallbackUrl { get; set; }

    [JsonPropertyName("auth")]
    public AuthResponse auth { get; set; }

    public string Message { get; set; }

    [JsonPropertyName("action")]
    public string Action { get; set; } = "";
}

public sealed class ErrorEnvelope
{
    public string Action { get; set; }
    public string[] Errors { get; set; }
}
