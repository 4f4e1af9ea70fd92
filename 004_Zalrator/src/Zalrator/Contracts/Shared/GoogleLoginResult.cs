/*
 * Login result model plus two signup types: a start request with an optional invitation code, and
 * a response pairing a session id with a URL.
 */
using System.Text.Json.Serialization;

namespace Zalrator.Contracts.Shared;

public sealed class GoogleLoginResult
{
  public bool Success { get; set; }
  public string? UserId { get; set; }
  public bool IsFirstRegister { get; set; }
  public string Action { get; set; } = "";

  /// <summary>
  /// The JSON name is always auth, whatever naming policy is applied.
  /// </summary>
  [JsonPropertyName("auth")]
  public AuthResponse? Auth { get; set; }

  /// <summary>Success/Action 값과 별개로 서버 응답 상태 메시지를 담습니다.</summary>
  public string? Message { get; set; }
}

public class StartSignupRequest
{
  public string? InvitationCode { get; set; }
}

public sealed class StartResponse
{
  public string SessionId { get; set; } = "";
  public string Url { get; set; } = "";
}
