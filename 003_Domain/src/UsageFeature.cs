/// <summary>用量功能</summary>
public enum UsageFeature
{
    /// <summary>
    /// Numbering starts at 1; UsageFeatures holds the matching lowercase string codes.
    /// </summary>
    Tts = 1,
    Translator = 2,
    Llm = 3,
}
