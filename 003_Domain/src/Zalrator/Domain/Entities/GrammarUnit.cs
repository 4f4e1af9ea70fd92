/*
 * Entity mapped to grammar_unit: a numbered unit of grammar text under one GrammarTopic, which it
 * reaches through TopicId.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zalrator.Domain.Entities
{
    [Table("grammar_unit")]
    public class GrammarUnit
    {
        /// <summary>
        /// None of these strings carries StringLength, so unlike GrammarTopic no attribute here
        /// limits their lengths.
        /// </summary>
        [Key]
        public string UnitID { get; set; } = null!;

        [Required]
        public string TopicId { get; set; } = null!;

        public int Unit { get; set; }

        [Required]
        public string UnitTitle { get; set; } = null!;

        [Required]
        public string Grammar { get; set; } = null!;

        [Required]
        public string Language { get; set; } = null!;

        [Required]
        public string Level { get; set; } = null!;

        /// <summary>
        /// InUse is a required string, not a bool.
        /// </summary>
        [Required]
        public string InUse { get; set; } = null!;

        public string? CreatedBy { get; set; }
        public string? UpdatedBy { get; set; }

        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// Navigation to the topic whose TopicId key equals this unit's TopicId.
        /// </summary>
        [ForeignKey(nameof(TopicId))]
        public GrammarTopic Topic { get; set; } = null!;
    }
}
