/*
 * Holds one usage record for a direct AI call, pairing token counts with computed and charged AU
 * amounts, a USD cost and optional JSON metadata.
 */
namespace Zalrator.Contracts.Shared;

public sealed class AiDirectUsageLogDto
{
    public string? UserId { get; set; }
    /// <summary>
    /// These four string defaults mean a record built without them still names a feature, provider,
    /// model and channel.
    /// </summary>
    public string Feature { get; set; } = "llm";
    public string Provider { get; set; } = "openai";
    public string Model { get; set; } = "gpt-4o-mini";
    public string Channel { get; set; } = "Cloud";
    public string? LessonUid { get; set; }
    public int TokensIn { get; set; }
    public int TokensOut { get; set; }
    public decimal AuComputed { get; set; }
    public decimal AuCharged { get; set; }
    public bool ChargeApplied { get; set; }
    public decimal CostUsd { get; set; }
    public string? MetaJson { get; set; }
    /// <summary>
    /// Defaults to the UTC time of construction, so a record for an earlier call needs this set
    /// explicitly.
    /// </summary>
    public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.UtcNow;
}
