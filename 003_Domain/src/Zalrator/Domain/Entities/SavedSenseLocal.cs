/*
 * Keeps a device-side copy of a saved word sense. It has the same sense fields as SavedSense, but
 * no UserId column, and adds DedupKey and a nullable SyncedAt. Each row gets a fresh GUID, so
 * duplicates are told apart only by DedupKey, whose string is composed by the code that creates
 * the row.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zalrator.Domain.Entities
{
    [Table("saved_sense_local")]
    public sealed class SavedSenseLocal
    {
        [Key]
        [MaxLength(36)]
        public string Uid { get; set; } = Guid.NewGuid().ToString();   // 本機 PK
        /// <summary>
        /// No attribute in this class makes DedupKey unique; the class only holds the composed
        /// string.
        /// </summary>
        public string DedupKey { get; set; } = "";                      // unique = (UserId, LangNative/Target, Lesson, SentenceLesson, Lexeme, Sense)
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

        /// <summary>
        /// SenseKey allows 100 characters here but only 64 in SavedSense, so a key longer than 64
        /// characters fits this table but not saved_sense.
        /// </summary>
        [MaxLength(100)]
        public string SenseKey { get; set; } = "";

        [MaxLength(20)]
        public string PartOfSpeech { get; set; } = "";

        [MaxLength(100)]
        public string Meaning { get; set; } = "";

        [MaxLength(200)]
        public string Definition { get; set; } = "";

        public string SenseJson { get; set; } = "";

        public int SenseIndex { get; set; }

        public DateTime? SyncedAt { get; set; }
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;
    }
}
