/*
 * Maps one row of the flashcard_history table. Each row is one graded review of a card. The card's
 * source is identified by table, root id and item id. The row also stores the session type, the
 * grade, the prompt and answer elements, optional timings and score, and the algorithm name and
 * version. Before and after snapshots of the card state are stored as JSON text.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zalrator.Domain.Entities
{
    /// <summary>One graded review of a card; the state before and after are JSON snapshots.</summary>
    [Table("flashcard_history")]
    public class FlashcardHistory
    {
        /// <summary>
        /// Unlike the other GUID keys in these entities, this one has no default. The caller must
        /// assign it before saving.
        /// </summary>
        [Key, StringLength(36)]
        public string HistoryUid { get; set; } = null!;

        [Required, StringLength(10)]
        public string UserId { get; set; } = null!;

        [Required, StringLength(36)]
        public string SourceTable { get; set; } = null!;

        [Required, StringLength(128)]
        public string SourceRootId { get; set; } = null!;

        /// <summary>
        /// SourceTable, SourceRootId and SourceId together point back to the reviewed item. The ids
        /// allow up to 128 characters.
        /// </summary>
        [Required, StringLength(128)]
        public string SourceId { get; set; } = null!;

        [Required, StringLength(20)]
        public string SessionType { get; set; } = null!;

        public FsrsGrade Grade { get; set; }
        public FlashcardElement PromptMask { get; set; }
        public FlashcardElement AnswerMask { get; set; }

        /// <summary>
        /// All timings are in milliseconds. They are nullable, so a missing measurement stays null
        /// rather than zero.
        /// </summary>
        public int? PromptMs { get; set; }
        public int? AnswerMs { get; set; }
        public int? DurationMs { get; set; }
        public double? Score { get; set; }

        [StringLength(20)]
        public string? Algorithm { get; set; }

        [StringLength(20)]
        public string? AlgoVersion { get; set; }

        /// <summary>
        /// These are free JSON text with no length limit. Their shape depends on the algorithm and
        /// version recorded above.
        /// </summary>
        public string? StateBeforeJson { get; set; }
        public string? StateAfterJson { get; set; }

        /// <summary>
        /// IsToDelete is a plain flag column. SyncedAt stays null until some code assigns it.
        /// </summary>
        public bool IsToDelete { get; set; }
        public DateTime? SyncedAt { get; set; }

        [StringLength(10)]
        public string? CreatedBy { get; set; }

        [StringLength(10)]
        public string? UpdatedBy { get; set; }

        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;
    }
}
