using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zalrator.Domain.Entities
{
    /// <summary>使用者心得/筆記(主檔)</summary>
    [Table("user_note")]
    public class UserNote
    {
        /// <summary>筆記唯一ID</summary>
        [Key, Required, StringLength(36)]
        public string NoteUid { get; set; } = Guid.NewGuid().ToString();

        /// <summary>課程ID</summary>
        [StringLength(36)]
        public string? LessonUid { get; set; }

        /// <summary>[FK="對應物件: LessonUid 欄位"]</summary>
        [ForeignKey("LessonUid")]
        public Lesson? Lesson { get; set; }

        /// <summary>會員ID</summary>
        [StringLength(10)]
        public string UserId { get; set; } = "";

        /// <summary>筆記的母語族群</summary>
        [StringLength(10)]
        public string LangNative { get; set; } = "";

        /// <summary>來源資料表 (字/詞/片語/例句)</summary>
        [Required, StringLength(64)]
        public string SourceTable { get; set; } = "";

        /// <summary>來源資料UID</summary>
        [Required, StringLength(36)]
        public string SourceUid { get; set; } = "";

        /// <summary>標題</summary>
        [MaxLength(200)]
        public string? Title { get; set; }

        /// <summary>使用者編輯的 Delta JSON</summary>
        public string DeltaJson { get; set; } = "{}";

        /// <summary>已淨化的 HTML 純字串快取</summary>
        public string HtmlSanitized { get; set; } = "";

        /// <summary>搜尋專用文字格式筆記內容</summary>
        public string TextIndex { get; set; } = "";

        /// <summary>首次撰寫人</summary>
        [Required, StringLength(10)]
        public string CreatedBy { get; set; } = "";

        /// <summary>最近異動人</summary>
        [Required, StringLength(10)]
        public string UpdatedBy { get; set; } = "";

        /// <summary>標記刪除</summary>
        public bool IsToDelete { get; set; }

        /// <summary>同步時間</summary>
        public DateTime? SyncedAt { get; set; }

        /// <summary>新增時間戳記</summary>
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;

        /// <summary>異動時間</summary>
        public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;
    }
}
