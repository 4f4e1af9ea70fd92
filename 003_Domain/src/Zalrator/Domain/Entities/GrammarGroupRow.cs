/*
 * Maps one row of the grammar_group_row table. The row is a grammar topic within a GrammarSet. It
 * holds a title, level, summary, reason for grouping, an HTML body, and a JSON list of terms not
 * to translate. It owns its examples through the Examples collection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zalrator.Domain.Entities
{
    [Table("grammar_group_row")]
    public class GrammarGroupRow
    {
        /// <summary>
        /// Defaults to a new 36-character GUID string.
        /// </summary>
        [Key, StringLength(36)]
        public string GrammarGroupId { get; set; } = Guid.NewGuid().ToString();

        /// <summary>
        /// This is the foreign key for the Set navigation below.
        /// </summary>
        [Required, StringLength(36)]
        public string GrammarSetId { get; set; } = null!;

        [Required, StringLength(36)]
        public string GroupKey { get; set; } = null!;

        [Required, StringLength(100)]
        public string TopicKey { get; set; } = null!;

        [Required, StringLength(100)]
        public string Title { get; set; } = null!;

        [Required, StringLength(16)]
        public string Level { get; set; } = null!;

        [Required]
        public string Summary { get; set; } = null!;

        [Required]
        public string WhyGrouped { get; set; } = null!;

        [Required]
        public string HtmlBody { get; set; } = null!;

        /// <summary>
        /// This is required JSON text. It must be a non-null string even when there are no terms.
        /// </summary>
        [Required]
        public string NoTranslateTermsJson { get; set; } = null!;

        /// <summary>
        /// Nullable and without a default, so it stays null unless set.
        /// </summary>
        public DateTime? CreatedAt { get; set; }

        [ForeignKey(nameof(GrammarSetId))]
        public GrammarSet Set { get; set; } = null!;

        /// <summary>
        /// Starts as an empty list, so a new group never has a null Examples collection.
        /// </summary>
        public ICollection<GrammarExampleRow> Examples { get; set; } = new List<GrammarExampleRow>();
    }
}
