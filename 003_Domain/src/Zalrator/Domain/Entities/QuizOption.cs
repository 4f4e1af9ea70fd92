/*
 * Holds one answer choice for a quiz question, linked through QuestionUid, with HTML content and
 * optional audio and image paths. Index gives its position among the question's options, and
 * IsCorrect marks the right choice.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zalrator.Domain.Entities
{
    [Table("quiz_option")]
    public class QuizOption
    {
        [Key]
        [StringLength(36)]
        public string OptionUid { get; set; } = null!;

        [StringLength(36)]
        public string? QuestionUid { get; set; }

        [ForeignKey(nameof(QuestionUid))]
        public QuizQuestion Question { get; set; } = null!;

        public int Index { get; set; }

        public string? ContentHtml { get; set; }

        [StringLength(200)]
        public string? AudioPath { get; set; }

        [StringLength(200)]
        public string? ImagePath { get; set; }

        public bool IsCorrect { get; set; }
    }
}
