/*
 * Stores one translation of a single field of a source row into TransLang. SourceTable,
 * SourceField and SourceUid locate the original, SourceValue and SourceHash hold its text and
 * hash, and TranslationText holds the result. LessonUid optionally ties the row to a Lesson.
 * Version starts at 1, and AutoTranslated, IsApproved and IsHtml describe how the text was made
 * and whether it is HTML.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zalrator.Domain.Entities
{
    [Table("translation")]
    public class Translation
    {
        /// <summary>
        /// Each new object gets a fresh GUID as its key, so saving the same source field and
        /// language again creates a separate row unless the caller loads and updates the existing
        /// one.
        /// </summary>
        [Key]
        [StringLength(36)]
        public string TranslationUid { get; set; } = Guid.NewGuid().ToString();

        [StringLength(36)]
        public string? LessonUid { get; set; }
        [ForeignKey(nameof(LessonUid))]
        public Lesson? Lesson { get; set; }

        [Required, MaxLength(10)]
        public string TransLang { get; set; } = null!;

        /// <summary>
        /// SourceLang defaults to an empty string, but TransLang, SourceTable, SourceField and
        /// SourceUid start null and are [Required], so a new Translation fails validation until all
        /// of them are set.
        /// </summary>
        [MaxLength(10)]
        public string SourceLang { get; set; } = "";

        // 來源定位（冗余欄位，使用 string 以避免分割多欄）
        [Required, MaxLength(30)]
        public string SourceTable { get; set; } = null!;
        [Required, MaxLength(36)]
        public string SourceField { get; set; } = null!;
        [Required, MaxLength(64)]
        public string SourceUid { get; set; } = null!;

        // 母語 TTS 語音名稱（e.g. "cmn-CN-XiaoxiaoNeural"）；非 SSML 翻譯留空
        [StringLength(100)]
        public string NativeVoice { get; set; } = "";

        // 額外鍵（保留作為單獨欄位以便舊資料相容）
        [StringLength(36)]
        public string? SourceKey { get; set; }
        public string TranslationText { get; set; } = "";
        public string SourceValue { get; set; } = "";
        [StringLength(64)]
        public string SourceHash { get; set; } = "";

        public int Version { get; set; } = 1;
        public bool IsHtml { get; set; }
        public bool AutoTranslated { get; set; }
        public bool IsApproved { get; set; }

        [StringLength(10)]
        public string? Vendor { get; set; }

        [StringLength(20)]
        public string? Model { get; set; }
        [StringLength(10)]
        public string? CreatedBy { get; set; }

        [StringLength(10)]
        public string? UpdatedBy { get; set; }

        /// <summary>
        /// What the last edit changed; the translation table has no column for it, so it is not
        /// stored.
        /// </summary>
        [NotMapped] public string? ChangeDescription { get; set; }

        /// <summary>
        /// IsToDelete flags a row for removal while it stays in the table, and SyncedAt and
        /// UploadedAt stay null until they are set.
        /// </summary>
        public bool IsToDelete { get; set; }
        public DateTime? SyncedAt { get; set; }
        public DateTime? UploadedAt { get; set; }

        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;
    }
}
