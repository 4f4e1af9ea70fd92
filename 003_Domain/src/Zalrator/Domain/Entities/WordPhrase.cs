using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zalrator.Domain.Entities
{
    /// <summary>片語/句子 (學習單元)</summary>
    [Table("word_phrase")]
    public class WordPhrase
    {
        /// <summary>PK</summary>
        [Key, StringLength(36)]
        public string PhraseId { get; set; }

        /// <summary>程度等級：A1 / A2 / B1 …</summary>
        public string? Level { get; set; }

        /// <summary>片語類型：1=單字 2=搭配 3=成語 4=諺語 5=片語</summary>
        public PhraseType PhraseType { get; set; }

        /// <summary>學習語言</summary>
        [Required]
        public string Language { get; set; } = "en";

        /// <summary>目前選用母語的翻譯 (不存入資料庫)</summary>
        [NotMapped]
        public string? Translation { get; set; }

        /// <summary>片語/句子本身</summary>
        [Required, StringLength(200)]
        public string PhraseText { get; set; } = "";

        /// <summary>備忘</summary>
        [StringLength(200)]
        public string? Memo { get; set; } = "";

        /// <summary>是否已確認可信</summary>
        public bool IsVerified { get; set; } = false;

        /// <summary>來源表：SentenceSpeech / WordSentence …</summary>
        [StringLength(30)]
        public string? SourceTable { get; set; }

        /// <summary>來源表的 PK（uid / auto-increment）</summary>
        [StringLength(36)]
        public string? SourceId { get; set; }

        /// <summary>導覽屬性, [FK="對應物件：WordId 欄位"]</summary>
        [ForeignKey(nameof(WordId))]
        public Word? Word { get; set; }

        /// <summary>詞條ID (FK → Word.WordId; 無對應 = NULL)</summary>
        [StringLength(36)]
        public string? WordId { get; set; }

        /// <summary>第一筆建立者</summary>
        [StringLength(10)]
        public string? CreatedBy { get; set; }

        /// <summary>最近修改者</summary>
        [StringLength(10)]
        public string? UpdatedBy { get; set; }

        /// <summary>刪除標記</summary>
        public bool IsToDelete { get; set; }

        /// <summary>已同步:回到手機這一欄位設今日時間</summary>
        public DateTime? SyncedAt { get; set; }

        /// <summary>新增時間戳記</summary>
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;

        /// <summary>異動時間</summary>
        public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;
    }
}
