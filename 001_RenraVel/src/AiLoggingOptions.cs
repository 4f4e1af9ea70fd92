namespace RenraVel;

/// <summary>
/// AI 呼叫紀錄的輸入摘要長度設定。
/// 預設截斷至 50 字，超過時附加 "..."。
/// </summary>
public static class AiLoggingOptions
{
    /// <summary>輸入摘要最大字數（預設 50）。</summary>
    public const int MaxInputSummaryLength = 50;

    /// <summary>
    /// 是否儲存完整輸入（預設 false）。
    /// </summary>
    public const bool StoreFullInput = false;

    /// <summary>
    /// 回傳輸入摘要；超過 MaxInputSummaryLength 時截斷並附加 "..."。
    /// </summary>
    public static string GetSummary(string originalInput)
    {
        // An input of exactly 50 characters is returned unchanged; only longer input is cut.
        if (originalInput.Length <= MaxInputSummaryLength)
            return originalInput;

        // An 80-character input gives its first 50 characters plus "...", 53 characters in all.
        return originalInput[..MaxInputSummaryLength] + "...";
    }
}
