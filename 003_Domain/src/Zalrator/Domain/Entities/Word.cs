using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zalrator.Domain.Entities
{
    /// <summary>
    /// 詞意 = 這個單詞「一種」身分 （語義層）
    /// </summary>
    [Table("word")]
    public class Word
    {
        /// <summary>詞條唯一ID</summary>
        [Key, StringLength(64)]
        public string WordId { get; set; }

        /// <summary>学习语言 (如: en、fr、ja…)</summary>
        [StringLength(10)]
        public string LangTarget { get; set; }

        /// <summary>ID: 詞幹 (Lemma)</summary>
        [ForeignKey("LexemeId")]
        public WordLexeme Lexeme { get; set; }

        /// <summary>詞幹: Lexeme表的Id  (1:N)</summary>
        [MaxLength(64)]
        public string LexemeId { get; set; } = "";

        /// <summary>翻譯 所用的 母语 (如: zh-TW、en-US…)</summary>
        [StringLength(10)]
        public string LangNative { get; set; }

        /// <summary>程度等級</summary>
        [StringLength(10)]
        public string Level { get; set; }

        /// <summary>詞幹 ex: day/days -&gt; day</summary>
        [StringLength(200)]
        public string Lemma { get; set; }

        /// <summary>信心分數</summary>
        public decimal? Confidence { get; set; }

        /// <summary> 一個字可能各種不同意思，這裡是第幾個（0, 1, 2）。多義字才需要 SenseIndex，單義字（一個 sense）可保持 SenseIndex 無意義或 = 0。</summary>
        public int? SenseIndex { get; set; } = 0;

        /// <summary>指示:對應 [原生字]字的來源</summary>    
        [NotMapped] public string WordForm { get; set; } = "";

        /// <summary>指示:對應 [語法說明]字的單複數/時態...</summary>
        [NotMapped] public string WordTense { get; set; } = "";

        /// <summary>這一筆word的意思來源</summary>
        [StringLength(10)]
        public SenseSourceType? Source { get; set; } = SenseSourceType.Ai;

        /// <summary>來源名稱</summary>
        [StringLength(20)]
        public string? Provider { get; set; }

        // ---------------------------------
        // 義項內容
        // ---------------------------------

        /// <summary>詞性 component.parts_of_speech.text</summary>
        [StringLength(20)]
        public string? PartOfSpeech { get; set; }

        /// <summary>英文釋義 sense.definition (for 英日互譯)</summary>
        [StringLength(200)]
        public string? Definition { get; set; }

        /// <summary>母語釋義 sense.definition (中文、繁體的解釋)</summary>
        [StringLength(100)]
        public string? NativeMeaning { get; set; }

        /// <summary>範例句  component.example.text</summary>
        [StringLength(200)]
        public string? Example { get; set; }

        /// <summary>範例翻譯 component.example.text (用目前的母語翻)</summary>
        [StringLength(200)]
        public string? ExampleTranslated { get; set; }

        /// <summary>KK音標 component.property[].pronunciation_general.text (for Cambridge GB)</summary>
        [StringLength(100)]
        public string? IPA { get; set; }

        /// <summary>KK音標 component.property[].pronunciation_general.text (for Cambridge US)</summary>
        [StringLength(100)]
        public string? IPA2 { get; set; }

        /// <summary>KK音標 component.property[].pronunciation_general.text (for Cambridge US)</summary>
        [StringLength(100)]
        public string? IPA3 { get; set; }

        /// <summary>圖片URL: a1b2c3/my_image.png</summary>
        [StringLength(200)]
        public string? ImagePath { get; set; }

        /// <summary>Image keyword; the word table has no column for it, so it is not stored.</summary>
        [NotMapped] public string? ImageKeyword { get; set; }

        // ---------------------------------
        // 全文保留備用
        // ---------------------------------

        /// <summary>查詢結果的完整 JSON</summary>
        public string? LookupJson { get; set; }

        /// <summary>人類或 API 是否確認可信（名詞釋義已確認、圖卡圖片已確認）</summary>
        public bool IsVerified { get; set; }

        // ---------------------------------
        // 個人記錄欄
        // ---------------------------------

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

        /// <summary>上傳時間 (數據：上次上傳到這裡的時間)</summary>
        public DateTime? UploadedAt { get; set; }

        /// <summary>新增時間戳記</summary>
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;

        /// <summary>異動時間</summary>
        public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;

    }
}
