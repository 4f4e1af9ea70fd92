/*
 * Stores a word sense a user saved from a lesson sentence: the lexeme, its surface and lemma
 * forms, the chosen SenseKey and SenseIndex, a short meaning and definition, and the full sense as
 * SenseJson. Every string column defaults to an empty string instead of null, so an unset field is
 * stored as "". Each new object gets a fresh GUID as its key, so the key alone does not block a
 * second save of the same sense by the same user.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zalrator.Domain.Entities
{
    [Table("saved_sense")]
    public class SavedSense
    {
        [Key]
        [MaxLength(36)]
        public string SavedSenseUid { get; set; } = Guid.NewGuid().ToString();

        [StringLength(10)]
        public string UserId { get; set; } = "";

        [StringLength(10)]
        public string LangTarget { get; set; } = "";

        [StringLength(10)]
        public string LangNative { get; set; } = "";

        [MaxLength(36)]
        public string LessonUid { get; set; } = "";

        [MaxLength(36)]
        public string SentenceLessonItemUid { get; set; } = "";

        [MaxLength(100)]
        public string LexemeKey { get; set; } = "";

        [MaxLength(100)]
        public string Surface { get; set; } = "";

        [MaxLength(100)]
        public string Lemma { get; set; } = "";

        [MaxLength(64)]
        public string SenseKey { get; set; } = "";

        [MaxLength(20)]
        public string PartOfSpeech { get; set; } = "";

        [MaxLength(100)]
        public string Meaning { get; set; } = "";

        [MaxLength(200)]
        public string Definition { get; set; } = "";

        public string SenseJson { get; set; } = "";

        public int SenseIndex { get; set; }

        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;

        public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;
    }
}
