/*
 * Request shapes for AI generation: a single call, a batch of per-item settings that share one
 * provider, and a grammar-to-HTML call. User and Schema are typed as object, so callers can pass
 * any structure or JSON Schema.
 */
using System.Text.Json;

namespace Zalrator.Contracts.Shared;

// 【單筆】生成請求
public sealed class AiGenerateRequest
{
    public string System { get; set; } = "";        // 系統提示語，單筆
    public object User { get; set; } = default!;    // 任意結構 → 後端會 Serialize
    public object? Schema { get; set; }             // 任意 JSON Schema（物件或可序列化物件）
    public string? Provider { get; set; }           // "openai" | "anthropic"
    public string? Model { get; set; }              // 例如 "gpt-5" / "claude-3-7-sonnet-20250219"

    public string? LangTarget { get; set; }
    public string? LessonUid { get; set; }

    public double? Temperature { get; set; }        // 也可用 null 表示不覆蓋
    public int? Seed { get; set; }
    public TimeSpan? Timeout { get; set; }
}

// 【批次】單筆項目的設定（可一次用不同 Seed/Temperature 甚至不同 Model）
public sealed class AiGenerateBatchItem
{
    public string System { get; set; } = "";
    public string Model { get; set; } = "";
    public object User { get; set; } = default!;
    public object? Schema { get; set; }
    /// <summary>
    /// Unlike the single request, Temperature and Seed here are not nullable, so an item that never
    /// sets them carries 0 for each.
    /// </summary>
    public double Temperature { get; set; }
    public int Seed { get; set; }
    public TimeSpan? Timeout { get; set; }
}

// 【批次】請求（重點：包含 MaxConcurrency 與 LessonUid）
public sealed class AiGenerateBatchRequest
{
    public List<AiGenerateBatchItem> Items { get; set; } = new();
    public string? Provider { get; set; }     // 全批次同供應商；單項目可用不同 Model
    /// <summary>
    /// Defaults to 4 when the caller leaves it unset; nothing in this type limits its range.
    /// </summary>
    public int MaxConcurrency { get; set; } = 4;

    public string? LessonUid { get; set; }
}

// 【語法 HTML 生成器】專用請求
public sealed class AiGrammarHtmlRequest
{
    public string TargetLangName { get; set; } = "";
    public string NativeLangName { get; set; } = "";
    public string Text { get; set; } = "";
    public string? Provider { get; set; }
    public string? Model { get; set; }
    public string? LessonUid { get; set; }
}
