namespace Zalrator.Contracts.Shared
{
  /// <summary>
  /// Text defaults to "", so a missing field reaches the handler as empty rather than null.
  /// </summary>
  public sealed class DetectRequest
  {
    /// <summary>要偵測語系的文字。</summary>
    public string Text { get; set; } = "";
  }

  /// <summary>
  /// Both constructors are kept: the parameterless one for initialisers and deserialisation, the
  /// other for direct construction.
  /// </summary>
  public sealed class DetectResponse
  {
    /// <summary>
    /// 偵測結果（語系碼，例如 "ja" / "en-US"）。
    /// </summary>
    public string Language { get; set; } = "";

    /// <summary>
    /// 預設建構子（供物件初始化器使用）。
    /// </summary>
    public DetectResponse() { }

    /// <summary>可直接用建構子建立。</summary>
    public DetectResponse(string language) => Language = language;
  }
}
