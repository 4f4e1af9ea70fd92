/*
 * Maps one row of the ai_usage_log table for a metered call. A row carries size counts (characters
 * and tokens), the units used, the base, discounted and applied charge figures, credits deducted,
 * and cost per unit with its currency. Nothing in the class computes one figure from another, so
 * every value must be filled in by the code that writes the row.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zalrator.Domain.Entities
{
    /// <summary>One metered AI, translation or TTS call served for a user, with what it cost and charged.</summary>
    [Table("ai_usage_log")]
    public class AiUsageLog
    {
        /// <summary>
        /// Defaults to a new 36-character GUID string, which fits the key length exactly.
        /// </summary>
        [Key, StringLength(36)]
        public string Uid { get; set; } = Guid.NewGuid().ToString();

        public string? UserId { get; set; }
        public string? LessonUid { get; set; }

        /// <summary>
        /// Feature, Provider and Model (and Currency below) start as null! and must be assigned
        /// before saving.
        /// </summary>
        public string Feature { get; set; } = null!;
        public string Provider { get; set; } = null!;
        public string Model { get; set; } = null!;

        public string? PlanCode { get; set; }
        public string? CorrelationId { get; set; }

        public int CharCount { get; set; }
        public int InputTokens { get; set; }
        public int OutputTokens { get; set; }
        /// <summary>
        /// TotalTokens is its own column and is not computed from InputTokens and OutputTokens
        /// here.
        /// </summary>
        public int TotalTokens { get; set; }

        public string? UnitKind { get; set; }
        public int AuSize { get; set; }
        public decimal AuUsed { get; set; }

        public decimal DwBase { get; set; }
        public decimal DwDiscount { get; set; }
        public decimal DwApplied { get; set; }
        public decimal CreditsDeducted { get; set; }

        public string Currency { get; set; } = null!;
        public decimal CogsPerAu { get; set; }
        public decimal Cost { get; set; }

        public string? PriceRef { get; set; }
        /// <summary>
        /// Null when no elapsed time was recorded, as distinct from zero milliseconds.
        /// </summary>
        public long? ElapsedMs { get; set; }
        public string? MetaJson { get; set; }

        public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.UtcNow;
    }
}
