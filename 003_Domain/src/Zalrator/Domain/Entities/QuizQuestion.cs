/*
 * Stores one quiz question inside a QuizSession, with HTML stem and explanation, its Options and
 * the Attempts made on it. The right answer is recorded twice, as CorrectIndex here and as
 * IsCorrect on the options, so code that changes one has to keep the other matching. SourceTable
 * and SourceId, and Origin and OriginId, trace where the question came from.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zalrator.Domain.Entities
{
    [Table("quiz_question")]
    public class QuizQuestion
    {
        [Key]
        [StringLength(36)]
        public string QuestionUid { get; set; } = null!;

        [StringLength(36)]
        public string? SessionUid { get; set; }
        [ForeignKey(nameof(SessionUid))]
        public QuizSession Session { get; set; } = null!;

        [StringLength(30)]
        public string? Type { get; set; }

        [StringLength(30)]
        public string? SourceTable { get; set; }

        [StringLength(36)]
        public string? SourceId { get; set; }

        [StringLength(200)]
        public string? Origin { get; set; }

        [StringLength(200)]
        public string? OriginId { get; set; }

        public string? StemHtml { get; set; }

        public int CorrectIndex { get; set; }

        public string? ExplanationHtml { get; set; }

        [StringLength(20)]
        public string? Difficulty { get; set; }

        public string? TagsJson { get; set; }

        [StringLength(36)]
        public string? SentenceItemUid { get; set; }

        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;

        public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// Both collections are virtual, so lazy-loading proxies can fill them if they are enabled,
        /// and they start as empty lists so they are never null on a new object.
        /// </summary>
        public virtual ICollection<QuizOption> Options { get; set; } = new List<QuizOption>();
        public virtual ICollection<QuizAttempt> Attempts { get; set; } = new List<QuizAttempt>();
    }
}
