/*
 * Groups the questions of one quiz run for a user. SourceType defaults to "AdHoc", and
 * SourceIdsJson can hold the source ids as a JSON string. Questions is the inverse of
 * QuizQuestion.SessionUid and starts empty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zalrator.Domain.Entities
{
    [Table("quiz_session")]
    public class QuizSession
    {
        [Key]
        [StringLength(36)]
        public string SessionUid { get; set; } = null!;

        [StringLength(10)]
        public string? UserId { get; set; }

        [StringLength(20)]
        public string SourceType { get; set; } = "AdHoc";

        public string? SourceIdsJson { get; set; }

        [StringLength(200)]
        public string? Title { get; set; }

        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;

        public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;

        public virtual ICollection<QuizQuestion> Questions { get; set; } = new List<QuizQuestion>();
    }
}
