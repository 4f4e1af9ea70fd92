using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zalrator.Domain.Entities
{
    /// <summary>會員的自建課程資料夾(書架)</summary>
    [Table("user_lesson_folder")]
    public class UserLessonFolder
    {
        /// <summary>課程夾ID</summary>
        [Key, StringLength(36)]
        public string FolderUid { get; set; } = Guid.NewGuid().ToString();

        /// <summary>上層課程夾ID</summary>
        [StringLength(36)]
        public string? ParentFolderUid { get; set; }

        /// <summary>會員ID</summary>
        public string? UserId { get; set; }

        /// <summary>資料夾名稱</summary>
        public string? FolderTitle { get; set; }

        /// <summary>排序序號</summary>
        public int SortOrder { get; set; }

        /// <summary>新增時間戳記</summary>
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    }
}
