/*
 * Entity mapped to the grammar_set table: one versioned grammar analysis of a lesson, which owns
 * its GrammarGroupRow groups through Groups.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zalrator.Domain.Entities
{
    /// <summary>One version of the grammar analysis of a lesson, with its groups.</summary>
    [Table("grammar_set")]
    public class GrammarSet
    {
        /// <summary>
        /// A new GUID string is 36 characters, which just fits StringLength(36), so the key is
        /// already filled when the object is constructed.
        /// </summary>
        [Key, StringLength(36)]
        public string GrammarSetId { get; set; } = Guid.NewGuid().ToString();

        [Required, StringLength(36)]
        public string LessonUid { get; set; } = null!;

        public int Version { get; set; }

        [Required, StringLength(20)]
        public string BaseLang { get; set; } = null!;

        [Required, StringLength(30)]
        public string Model { get; set; } = null!;

        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;

        public ICollection<GrammarGroupRow> Groups { get; set; } = new List<GrammarGroupRow>();
    }
}
