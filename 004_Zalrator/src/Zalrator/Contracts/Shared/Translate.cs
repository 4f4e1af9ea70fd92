using System.Collections.Generic;

namespace Zalrator.Contracts.Shared
{
  /// <summary>
  /// No parameterless constructor, so deserializers must bind through the text parameter.
  /// </summary>
  public sealed class TranslateItem
  {
    /// <summary>待翻譯的原文（不可為 null/空字串）</summary>
    public string Text { get; set; } = string.Empty;

    /// <summary>建構子</summary>
    public TranslateItem(string text) => Text = text;
  }

  /// <summary>
  /// Items is initialised to an empty list, so a request with no Items serialises as an empty
  /// array, not null.
  /// </summary>
  public sealed class TranslateRequest
  {
    /// <summary>目標語系（如 zh-TW / en-US）</summary>
    public string To { get; set; } = string.Empty;

    /// <summary>來源語系（可空字串為自動偵測）</summary>
    public string? From { get; set; }

    /// <summary>待翻譯清單（不可為 null）</summary>
    public List<TranslateItem> Items { get; set; } = new();

    /// <summary>快取用的 LessonUid（可選）</summary>
    public string? LessonUid { get; set; }

    /// <summary>可指定 Provider（"google" 或 "openai"），可為 null 使用預設</summary>
    public string? Provider { get; set; }

    /// <summary>可指定 Model（OpenAI 專用），可為 null 使用預設</summary>
    public string? Model { get; set; }

    /// <summary>強制使用 OpenAI（忽略 Provider 設定）</summary>
    public bool ForceOpenAi { get; set; }

    /// <summary>忽略快取，強制重新翻譯</summary>
    public bool IgnoreCache { get; set; }
  }

  /// <summary>
  /// Src and Dst start as empty strings, never null, so an unset field reads as "".
  /// </summary>
  public sealed class TranslateResultItem
  {
    /// <summary>原文（對齊來源）</summary>
    public string Src { get; set; } = string.Empty;

    /// <summary>譯文（對齊來源）</summary>
    public string Dst { get; set; } = string.Empty;
  }

  /// <summary>
  /// 回應模型（建構子參數為 Items/TotalChars/Cost）
  /// </summary>
  public sealed record TranslateResponse(
      List<TranslateResultItem> Items,
      int TotalChars,
      decimal Cost
  );
}
