using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zalrator.Domain.Entities
{
    /// <summary>語言設定表</summary>
    [Table("user_language")]
    public class UserLanguage
    {
        /// <summary>惟一ID</summary>
        [Key, Required, StringLength(36)]
        public string Uid { get; set; } = Guid.NewGuid().ToString();

        /// <summary>會員ID</summary>
        [StringLength(10)]
        public string UserId { get; set; } = "";

        /// <summary>語言代碼 (如: zh-TW、en-US…)</summary>
        [StringLength(10)]
        public string Language { get; set; } = "";

        /// <summary>True=學習語言</summary>
        public bool IsTarget { get; set; }

        /// <summary>True=母語</summary>
        public bool IsNative { get; set; }

        /// <summary>True=流暢語言</summary>
        public bool IsGood { get; set; }

        /// <summary>是否啟用此語言設定</summary>
        public bool IsActive { get; set; } = true;

        /// <summary>最近使用時間</summary>
        public DateTime LastUsedAt { get; set; } = DateTime.UtcNow;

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
