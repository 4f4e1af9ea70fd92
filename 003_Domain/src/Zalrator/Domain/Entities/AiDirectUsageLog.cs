/*
 * Maps one row of the ai_direct_usage_log table. It records an AI call the app made itself: its
 * token counts, the computed and charged units, whether the charge was applied, and its cost.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zalrator.Domain.Entities
{
    /// <summary>An AI call that the app made itself and reported (AiDirectUsageLogDto).</summary>
    [Table("ai_direct_usage_log")]
    public class AiDirectUsageLog
    {
        /// <summary>
        /// Defaults to a new GUID string, which is 36 characters and fits the length limit exactly.
        /// </summary>
        [Key, StringLength(36)]
        public string Uid { get; set; } = Guid.NewGuid().ToString();

        public string? UserId { get; set; }
        /// <summary>
        /// Feature, Provider, Model and Channel start as null! and have no default, so the caller
        /// must set them before saving.
        /// </summary>
        public string Feature { get; set; } = null!;
        public string Provider { get; set; } = null!;
        public string Model { get; set; } = null!;
        public string Channel { get; set; } = null!;
        public string? LessonUid { get; set; }
        public int TokensIn { get; set; }
        public int TokensOut { get; set; }
        public decimal AuComputed { get; set; }
        /// <summary>
        /// AuComputed and AuCharged are stored separately. No field here derives one from the
        /// other, and ChargeApplied is set independently of both.
        /// </summary>
        public decimal AuCharged { get; set; }
        public bool ChargeApplied { get; set; }
        public decimal CostUsd { get; set; }
        public string? MetaJson { get; set; }

        public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.UtcNow;
    }
}
