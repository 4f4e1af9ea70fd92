/*
 * Records the characters and tokens one operation used, and picks which figure to charge.
 */
using System;

namespace Zalrator.Domain.ValueObjects;
public class UsageMeasure
{
    public int CharCount { get; set; }     // 字元數
    public int InputTokens { get; set; }   // responses[].usage.input_tokens
    public int OutputTokens { get; set; }  // responses[].usage.output_tokens
    /// <summary>
    /// The total is always InputTokens plus OutputTokens and is never stored. ResolveUsage returns
    /// CharCount only for unit kind "char" in any letter case, and this total for every other
    /// value, null included.
    /// </summary>
    public int TotalTokens => InputTokens + OutputTokens;

    // 根據計價單位回傳要扣的用量
    public int ResolveUsage(string unitKind) =>
        string.Equals(unitKind, "char", StringComparison.OrdinalIgnoreCase)
            ? CharCount
            : TotalTokens; // 預設 token 計價

    public override string ToString()
        => $"Chars={CharCount}, InTok={InputTokens}, OutTok={OutputTokens}, Total={TotalTokens}";

}
