/*
 * Links a word to a related word: WordId and RelatedWordId are both foreign keys to Word, behind
 * the Word and RelatedWord navigations, and Type is stored as an int. Both ids default to empty
 * strings, so an unset link points to an empty key rather than null.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zalrator.Domain.Entities
{
    [Table("synonym")]
    public class Synonym
    {
        [Key]
        [StringLength(36)]
        public string SynonymId { get; set; } = null!;

        [StringLength(36)]
        public string WordId { get; set; } = "";

        [StringLength(10)]
        public string? Language { get; set; }
        [StringLength(36)]
        public string RelatedWordId { get; set; } = "";
        [ForeignKey(nameof(WordId))]
        public Word? Word { get; set; }

        [ForeignKey(nameof(RelatedWordId))]
        public Word? RelatedWord { get; set; }

        [StringLength(10)]
        public int Type { get; set; }

        [StringLength(10)]
        public string? CreatedBy { get; set; }

        [StringLength(10)]
        public string? UpdatedBy { get; set; }

        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;
    }
}
