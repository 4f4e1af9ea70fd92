/*
 * Entity mapped to grammar_topic: a titled, described topic for one language and level, with the
 * ids of the users who created and updated it and their timestamps.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zalrator.Domain.Entities
{
    [Table("grammar_topic")]
    public class GrammarTopic
    {
        /// <summary>
        /// Unlike GrammarSet, this key has no default and must be set before saving.
        /// </summary>
        [Key, StringLength(36)]
        public string TopicId { get; set; } = null!;

        [Required, StringLength(10)]
        public string Language { get; set; } = null!;

        [Required, StringLength(10)]
        public string Level { get; set; } = null!;

        [Required, StringLength(100)]
        public string TopicTitle { get; set; } = null!;

        [Required, StringLength(200)]
        public string Description { get; set; } = null!;

        [StringLength(10)]
        public string? CreatedBy { get; set; }

        [StringLength(10)]
        public string? UpdatedBy { get; set; }

        /// <summary>
        /// Both stamps take UTC at construction, and nothing here refreshes UpdatedAt when the row
        /// changes.
        /// </summary>
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;
    }
}
