using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Zalrator.Domain.Entities;

namespace Zalrator.Domain.Entities
{
    /// <summary>
    /// 詞形 = 這個單詞「一種」實際寫法 （表記層）
    /// - 表記 = 字母長什麼樣
    /// - 讀音 = 怎麼唸（可被同形異義字共享）
    /// </summary>
    [Table("word_form")]
    public class WordForm
    {
        /// <summary>PK，任意分配的詞條ID</summary>
        [Key, StringLength(36)]
        public string FormId { get; set; } = Guid.NewGuid().ToString();

        /// <summary>詞素ID (FK → WordLexeme.LexemeId)，學習語言詞形</summary>
        [MaxLength(64)]
        public string LexemeId { get; set; } = "";

        /// <summary>學習語言：en / zh-TW</summary>
        [StringLength(10)]
        public string LangTarget { get; set; }

        /// <summary>導覽屬性 [FK="對應物件: LexemeId 欄位"]</summary>
        [ForeignKey("LexemeId")]
        public WordLexeme Lexeme { get; set; }

        /// <summary>詞形實際寫法 (原始顯示用，如 "fiancé")</summary>
        [StringLength(100)]
        public string FormText { get; set; } = "";

        /// <summary>純 ASCII 小寫；排序 / 搜尋用 (如 fiancé 存成 fiance)</summary>
        [StringLength(100)] 
        public string FormTextNorm { get; set; } = "";

        /// <summary>時態： singular=單數 / plural=複數 / infinitive=不定式 / past=過去式 / gerund=動名詞 / comparative=比較級 / superlative=最高級</summary>
        [StringLength(20)]
        public string Tense { get; set; } = string.Empty;

        /// <summary>此詞形的備註</summary>
        public string Note { get; set; } = string.Empty;

        /// <summary>這一筆word的意思來源</summary>
        [StringLength(10)]
        public SenseSourceType? Source { get; set; } = SenseSourceType.Ai;

        /// <summary>建立者會員ID</summary>
        [StringLength(10)]
        public string CreatedBy { get; set; }

        /// <summary>最後修改者會員ID</summary>
        [StringLength(10)]
        public string UpdatedBy { get; set; }

        /// <summary>刪除標記</summary>
        public bool IsToDelete { get; set; }

        /// <summary>已同步:回到手機這一欄位設今日時間</summary>
        public DateTime? SyncedAt { get; set; }

        /// <summary>建立時間</summary>
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;

        /// <summary>異動時間</summary>
        public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;

    }
}
