using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zalrator.Domain.Entities
{
    /// <summary>
    /// 单词詞義例句表：仅与 Word 有关：
    /// 1. 提供 LangTarget、WordId、LangNative。
    /// 2. 難易度 Level 是「句子」個別賦予的，而不是賦予在「单词」上
    /// </summary>
    [Table("word_sentence")]
    public class WordSentence
    {
        /// <summary>PK</summary>
        [Key, StringLength(36)]
        public string SentenceUid { get; set; } = Guid.NewGuid().ToString();

        /// <summary>學習語言</summary>
        [StringLength(10)] public string? LangTarget { get; set; }

        /// <summary>母語</summary>
        [StringLength(10)] public string? LangNative { get; set; }

        /// <summary>詞條ID</summary>
        [StringLength(64)] public string WordId { get; set; }

        /// <summary>在Word表內對應 SenseIndex (例如 apple有多個Word 義項: SenseIndex可能是0="果實 fruit",1="品牌 Apple Inc.",2="蘋果樹 apple tree")</summary>
        public int SenseIndex { get; set; }

        /// <summary>原文</summary>
        [StringLength(300)] public string Sentence { get; set; }

        /// <summary>翻譯</summary>
        [StringLength(300)] public string? Translation { get; set; }

        /// <summary>來源表：SentenceSpeech / WordSentence …</summary>
        public string? SourceTable { get; set; }

        /// <summary>來源表的 PK（uid / auto-increment）</summary>
        [StringLength(64)] public string? SourceId { get; set; }

        /// <summary>難度 A1-C2</summary>
        [StringLength(10)] public string? Level { get; set; }

        /// <summary>本筆欄位的來源</summary>
        [StringLength(10)]
        public SenseSourceType? Source { get; set; } = SenseSourceType.Ai;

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
