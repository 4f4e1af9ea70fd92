/*
 * Holds one row of spaced-repetition settings per user, keyed by UserId, with defaults
 * RequestRetention 0.9, SameDayMinMinutes 20, MaxNewCardsPerRound 20 and MaxReviewCardsPerRound
 * 200.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zalrator.Domain.Entities
{
    [Table("srs_setting")]
    public class SrsSetting
    {
        [Key]
        [StringLength(10)]
        public string UserId { get; set; } = null!;

        public double RequestRetention { get; set; } = 0.9;
        public int SameDayMinMinutes { get; set; } = 20;

        /// <summary>
        /// RoundTo stores the enum member name as text through nameof, so renaming
        /// SrsRoundTo.Minute changes this default but not rows already stored.
        /// </summary>
        [StringLength(10)]
        public string RoundTo { get; set; } = nameof(SrsRoundTo.Minute);

        public int MaxNewCardsPerRound { get; set; } = 20;
        public int MaxReviewCardsPerRound { get; set; } = 200;

        public bool IsToDelete { get; set; }
        public DateTime? SyncedAt { get; set; }
    }
}
