using System;
using System.Text.Json.Serialization;

namespace Zalrator.Contracts.Shared;

/// <summary>
/// Google 인증 확인 결과 및 엔진/세션 브릿지 상태 환원 모델 (AD-15)
/// </summary>
public class GoogleAuthResult
{
  /// <summary>인증 결과 상태</summary>
  [JsonConverter(typeof(JsonStringEnumConverter))]
  public GoogleAuthStatus Status { get; set; }

  /// <summary>내부 추적을 위한 고유 문서/세션 엔진 ID (GUID)</summary>
  public string? SessionId { get; set; }

  /// <summary>가입 또는 로그인이 처리된 대상 유저의 내부 식별자</summary>
  public string? UserId { get; set; }

  /// <summary>실패 혹은 대기 상태 사유 메시지</summary>
  public string? Message { get; set; }

  // ----- 로그인/신규가입 성공 시 발급되는 앱 및 구글 토큰 묶음 (엔진 관리) -----
  public string? AppAccessToken { get; set; }
  /// <summary>
  /// The app access and refresh tokens are set only by Success; every other factory leaves them and
  /// their expiry times null.
  /// </summary>
  public DateTimeOffset? AppAccessTokenExpiresAt { get; set; }

  public string? AppRefreshToken { get; set; }
  /// <summary>
  /// Expiry times are nullable, so a token may arrive without an expiry time; a null expiry does
  /// not mean the token has expired.
  /// </summary>
  public DateTimeOffset? AppRefreshTokenExpiresAt { get; set; }

  public string? GoogleAccessToken { get; set; }
  /// <summary>
  /// The Google token properties use the names GoogleAccessExpiresAt and GoogleRefreshExpiresAt,
  /// unlike the app ones, so they serialize under those names.
  /// </summary>
  public DateTimeOffset? GoogleAccessExpiresAt { get; set; }

  public string? GoogleRefreshToken { get; set; }
  /// <summary>
  /// A null Google refresh token or expiry is a valid Success result, because every token argument
  /// of Success defaults to null.
  /// </summary>
  public DateTimeOffset? GoogleRefreshExpiresAt { get; set; }

  /// <summary>인증 식별된 구글 계정 정보</summary>
  public GoogleUserInfo? User { get; set; }

  /// <summary>진행중인 세션 대기 상태 응답</summary>
  public static GoogleAuthResult Pending(string sessionId) => new()
  {
    Status = GoogleAuthStatus.Pending,
    SessionId = sessionId
  };

  /// <summary>토큰 및 세션 마감 성공 결과</summary>
  public static GoogleAuthResult Success(
    string sessionId,
    string userId,
    string message,
    GoogleUserInfo? user = null,
    string? appAccess = null,
    DateTimeOffset? appAccessExp = null,
    string? appRefresh = null,
    DateTimeOffset? appRefreshExp = null,
    string? gAccess = null,
    DateTimeOffset? gAccessExp = null,
    string? gRefresh = null,
    DateTimeOffset? gRefreshExp = null) => new()
    {
      Status = GoogleAuthStatus.Success,
      Message = message,
      SessionId = sessionId,
      UserId = userId,
      User = user,
      AppAccessToken = appAccess,
      AppAccessTokenExpiresAt = appAccessExp,
      AppRefreshToken = appRefresh,
      AppRefreshTokenExpiresAt = appRefreshExp,
      GoogleAccessToken = gAccess,
      GoogleAccessExpiresAt = gAccessExp,
      GoogleRefreshToken = gRefresh,
      GoogleRefreshExpiresAt = gRefreshExp
    };

  /// <summary>다른 사용자가 연동한 구글 계정 충돌 결과</summary>
  public static GoogleAuthResult GoogleAlreadyLinked(GoogleUserInfo user) => new()
  {
    Status = GoogleAuthStatus.GoogleAlreadyLinked,
    User = user
  };

  /// <summary>로컬 계정 연결 선행 요청 결과</summary>
  public static GoogleAuthResult EmailExistsNeedLink(GoogleUserInfo user, string userId) => new()
  {
    Status = GoogleAuthStatus.EmailExistsNeedLink,
    User = user,
    UserId = userId
  };

  /// <summary>일반 초대코드 가입 결과</summary>
  public static GoogleAuthResult NotRegistered(GoogleUserInfo user) => new()
  {
    Status = GoogleAuthStatus.NotRegistered,
    User = user
  };

  /// <summary>파이프라인 실패 결과</summary>
  public static GoogleAuthResult Failed(string message, string? sessionId = null, string? userId = null) => new()
  {
    Status = GoogleAuthStatus.Failed,
    Message = message,
    SessionId = sessionId ?? "",
    UserId = userId
  };
}
