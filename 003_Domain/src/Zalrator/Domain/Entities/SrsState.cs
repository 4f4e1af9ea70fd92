/*
 * Holds spaced-repetition scheduling state for one card of one user. SourceTable, SourceId,
 * SourceRootId and LexemeKey trace where the card came from, PromptMask and AnswerMask pick which
 * elements are shown, and Stability, Difficulty, DueAt, Reps, Lapses and Interval carry the FSRS
 * values. FsrsState keeps the state kind as text and FsrsJson an optional snapshot. The duplicate
 * rule in the summary is a combination of columns, not the key, and SrsUid has to be assigned by
 * the caller.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zalrator.Domain.Entities
{
    /// <summary>重複記錄就用UserId+SourceTable+SourceId+LexemeKey+SenseKey</summary>
    [Table("srs_state")]
    public class SrsState
    {
        [Key]
        [StringLength(36)]
        public string SrsUid { get; set; } = null!;

        [StringLength(10)]
        public string UserId { get; set; } = null!;

        // 來源追溯
        // "LessonItem", "LexicalItem", "Custom", ...

        [StringLength(30)]
        public string SourceTable { get; set; } = null!;

        /// <summary>
        /// SourceId allows 128 characters, wider than the 36 used by GUID keys elsewhere, so it can
        /// hold ids that are not GUIDs.
        /// </summary>
        [StringLength(128)]
        public string SourceId { get; set; } = null!;

        // 冗餘索引欄：語意群組（句子/詞義/字段）起始 id，跟 Lexicon.Flashcard.IIslandGroup.RootId 對齊。
        // 拆牌派生的每張牌都帶同一個 SourceRootId，做「整句刪除 / 重拆段落刪除 / 詞彙視圖」查詢用。
        // 既有的 Lexical／Letter／ssml 牌：sentence 體寫 sentence uid、sentence-lexical 牌寫 LexicalItemId、
        // ssml 牌寫 TranslationUid。
        [StringLength(128)]
        public string? SourceRootId { get; set; }

        // Lexical/IpaLetter/SSML 專用冗餘索引欄
        [MaxLength(100)]
        public string? LexemeKey { get; set; }

        public FlashcardElement PromptMask { get; set; }
        public FlashcardElement AnswerMask { get; set; }

        // ---- FSRS 狀態欄位（FsrsState 序列化存於 FsrsJson）----
        public double Stability { get; set; }
        public double Difficulty { get; set; }
        public DateTime? LastReviewedAt { get; set; }
        public DateTime? DueAt { get; set; }
        public int Reps { get; set; }
        public int Lapses { get; set; }
        public int Interval { get; set; }          // 0　= 還在步驟學習（尚未畢業）

        public FsrsGrade? LastGrade { get; set; }

        /// <summary>FSRS 內部狀態枚舉（(FsrsStateKind)X).ToString()）</summary>
        [StringLength(20)]
        public string FsrsState { get; set; } = null!;

        /// <summary>Consolidate 之後序列化 Rxos FsrsState 快照（debug / 跨版本 migration用）</summary>
        public string? FsrsJson { get; set; }

        public bool IsToDelete { get; set; }
        public DateTime? SyncedAt { get; set; }

        /// <summary>
        /// CreatedAt and UpdatedAt take the UTC time at construction, while LastReviewedAt and
        /// DueAt have no default and stay null until set.
        /// </summary>
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;
    }
}
