/*
 * Records one answer to a quiz question: the selected option's index, whether it was correct, a
 * Grade and the elapsed time in milliseconds. Each attempt points to its QuizQuestion through
 * QuestionUid, and AttemptUid has to be assigned by the caller.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zalrator.Domain.Entities
{
    [Table("quiz_attempt")]
    public class QuizAttempt
    {
        [Key]
        [StringLength(36)]
        public string AttemptUid { get; set; } = null!;

        [StringLength(36)]
        public string? QuestionUid { get; set; }

        [ForeignKey(nameof(QuestionUid))]
        public QuizQuestion Question { get; set; } = null!;

        public int SelectedIndex { get; set; }

        public bool IsCorrect { get; set; }

        public int Grade { get; set; }

        public int ElapsedMs { get; set; }

        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    }
}
