using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Zalrator.Domain.Entities;

namespace Zalrator.Domain.Entities
{
    /// <summary>詞幹表 (Lemma 正規化) 重構: 拆分為詞語義單位(Sense)與 詞語法形式單位 (Form) </summary>
    [Table("word_lexeme")]
    public sealed class WordLexeme
    {
        /// <summary>PK；LexemeId 系統亂數編號 TEXT 36 字</summary>
        [Key, MaxLength(64)]
        public string LexemeId { get; set; } = Guid.NewGuid().ToString();

        /// <summary>學習語言：en / zh-TW</summary>
        [MaxLength(16)]
        public string LangTarget { get; set; } = "en";

        /// <summary>詞素本身</summary>
        [MaxLength(200)]
        public string Lemma { get; set; } = "";

        /// <summary>新增時間戳記</summary>
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;

        /// <summary>異動時間</summary>
        public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;

        /// <summary>導覽屬性: 這個詞素底下的 Sense 列表 (1 個詞素 : N 個 Sense)</summary>
        public ICollection<Word> Senses { get; set; } = new List<Word>();

        /// <summary>導覽屬性: 這個詞素底下的 語法形式 列表 (1 個語言詞素 : N 個語言形狀)</summary>
        public ICollection<WordForm> Forms { get; set; } = new List<WordForm>();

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
    }
}
