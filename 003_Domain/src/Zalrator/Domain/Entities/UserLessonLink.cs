using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace Zalrator.Domain.Entities
{
    /// <summary>
    /// 用户学习本：与 Lesson 表的关系（用户课程表）
    /// 学科名称存放在 LESSON 表中。每部教材就是一门学科、课程。
    /// 同步部分：
    /// 将用户对 Lesson 的个人学习状态（如最后打开时间、是否置顶）写入本表，
    /// 上传至 Hemingway 以实现跨设备学习状态同步。
    /// 用于记录 "用户与课程" 的关系信息（如收藏、置顶、最近打开等），
    /// 该表作为关系表存在，而非临时状态表。
    /// 收藏：下面这两个字段属于主表（UserLessonLink），用于表示用户与课程的“收藏关系”，而不是瞬时状态。
    /// 标记用户与课程的关系（我是否收藏了它）
    /// 只在 UI 上使用（是否显示收藏图标）
    /// 它们随主键（LinkUid）一起上传，始终与 UserId + LessonUid 配对
    /// </summary>
    [Table("user_lesson_link")]
    public class UserLessonLink
    {
        /// <summary>
        /// 课程
        /// </summary>
        [ForeignKey("LessonUid")]
        [JsonIgnore]
        public Lesson? Lesson { get; set; }

        /// <summary>
        /// 用户所属学习本
        /// </summary>
        public string? FolderUid { get; set; }

        /// <summary>
        /// 是否置顶
        /// </summary>
        public bool IsPinned { get; set; } = false;

        /// <summary>
        /// 最后打开时间
        /// </summary>
        public DateTime? LastOpenedAt { get; set; }

        /// <summary>
        /// 课本本体
        /// </summary>
        [ForeignKey("FolderUid")]
        [NotMapped]
        public UserLessonFolder? Folder { get; set; }

        /// <summary>
        /// 逻辑删除标记：
        /// true 表示本记录正在等待从远端课本中移除（同步删除过程中的中间状态）
        ///
        /// 使用场景：
        /// 在同步远程课本 → 本地课本结构时，远端视频被删除 →
        /// 当前本地课本应中删除该视频。为防止其它设备同时编辑造成冲突，
        /// 先打标记为 ToDelete，再执行真实删除。
        /// </summary>
        public bool IsToDelete { get; set; } = false;

        /// <summary>
        /// 本地操作时间
        /// </summary>
        public DateTime? SyncedAt { get; set; }

        // =========================关系字段（PK + FK）=========================

        /// <summary>
        /// 主键：关联用户与课程的唯一 ID
        /// </summary>
        [Key]
        [StringLength(36)]
        public string LinkUid { get; set; } = Guid.NewGuid().ToString();

        /// <summary>
        /// 外键：用户 ID
        /// </summary>
        [Required, StringLength(10)]
        public string UserId { get; set; } = string.Empty;

        /// <summary>
        /// 外键：课程 UID（等价于你数据库里的 lesson_uid）
        /// </summary>
        [Required, StringLength(36)]
        public string LessonUid { get; set; } = string.Empty;

        /// <summary>
        /// 刚刚收藏时的时间（可空，因为收藏可能发生在很久之后）
        /// </summary>
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// 最近一次用户操作这条 link 的时间
        /// </summary>
        public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// The only constructor, so every link must be built with these four values. A null linkUid
        /// gets a new GUID; userId and lessonUid are not checked.
        /// </summary>
        public UserLessonLink(string linkUid, string userId, string lessonUid, bool isToDelete)
        {
            // Falls back to a fresh GUID when null is passed, so a caller can omit the key.
            LinkUid = linkUid ?? Guid.NewGuid().ToString();
            UserId = userId;
            LessonUid = lessonUid;
            IsToDelete = isToDelete;
        }
    }
}
