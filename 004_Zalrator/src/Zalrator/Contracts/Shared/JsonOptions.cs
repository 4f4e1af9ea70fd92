using System.Text.Json;

namespace Zalrator.Contracts.Shared;

/// <summary>
/// The Web defaults already turn on case-insensitive matching; setting it again here changes
/// nothing.
/// </summary>
public static class JsonOptions
{
  /// <summary>
  /// 웹 플랫폼에서 표준적으로 사용하는 JSON 설정
  /// - CamelCase 네이밍
  /// - 읽기/쓰기 시 대소문자 무시
  /// </summary>
  public static readonly JsonSerializerOptions Web = new(JsonSerializerDefaults.Web)
  {
    PropertyNameCaseInsensitive = true
  };
}
