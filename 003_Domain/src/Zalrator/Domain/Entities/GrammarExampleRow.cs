/*
 * Maps one row of the grammar_example_row table. The row links a sentence item to a grammar group,
 * with the quoted snippet and an explanatory note.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zalrator.Domain.Entities
{
    [Table("grammar_example_row")]
    public class GrammarExampleRow
    {
        /// <summary>
        /// Defaults to a new 36-character GUID string.
        /// </summary>
        [Key, StringLength(36)]
        public string GrammarExampleId { get; set; } = Guid.NewGuid().ToString();

        /// <summary>
        /// This is the foreign key for the Group navigation below. The example must belong to a
        /// group.
        /// </summary>
        [Required, StringLength(36)]
        public string GrammarGroupId { get; set; } = null!;

        [Required, StringLength(36)]
        public string SentenceItemUid { get; set; } = null!;

        [Required]
        public string Snippet { get; set; } = null!;

        [Required]
        public string Note { get; set; } = null!;

        /// <summary>
        /// Nullable and without a default, so it stays null unless set.
        /// </summary>
        public DateTime? CreatedAt { get; set; }

        [ForeignKey(nameof(GrammarGroupId))]
        public GrammarGroupRow Group { get; set; } = null!;
    }
}
