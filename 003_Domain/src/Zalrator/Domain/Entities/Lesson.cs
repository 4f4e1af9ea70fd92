using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Globalization;
using System.Text.Json.Serialization;

namespace Zalrator.Domain.Entities
{
    /// <summary>
    /// A single table holds both courses and lessons; child lessons point to their course through
    /// CourseUid.
    /// </summary>
    [Table("lesson")]
    public class Lesson
    {
        // 1. 主键与层级结构
        [Key]
        [StringLength(36)]
        public string LessonUid { get; set; } = Guid.NewGuid().ToString();

        /// <summary>
        /// Self-referencing key; null for a top-level lesson or a course.
        /// </summary>
        public string? CourseUid { get; set; }  // 若本条是课程，则下级会有多个课（father_lesson_id 为本课程的 lesson_uid）

        [ForeignKey("CourseUid")]
        public Lesson? Course { get; set; }

        /// <summary>
        /// Inverse side of CourseUid; it is filled only when the navigation is loaded.
        /// </summary>
        public ICollection<Lesson> ChildLessons { get; set; } = new List<Lesson>(); // 导航属性（仅 LessonType 为 Course 时有意义）


        /// <summary>
        /// 子课程数量（非数据库字段，用于前端显示统计）
        /// </summary>
        [NotMapped]
        public int? ChildLessonCount { get; set; }  // 子课程数量（非数据库字段，用于前端显示统计）



        // 2. 基础属性
        public int LessonNo { get; set; } = 0;            // 课程编号：男厕体系的一套课用序号，如果没有则为零

        [StringLength(20)]
        public string? LessonCode { get; set; } = "";       // 课程编码或 UID 缩写


        // 注: 由于本表与学习本等表通过 SourceTable 和 SourceEntityID 关联，因此不可再关联 PublisherId。Entity 是记录在某个表中的。
        [StringLength(10)]
        public string? PublisherId { get; set; }

        /// <summary>
        /// PublisherId is the foreign key for this navigation; a null id leaves it without a
        /// publisher.
        /// </summary>
        [ForeignKey("PublisherId")]
        public Publisher? Publisher { get; set; }

        /// <summary>
        /// StringLength is applied to an int here, so it sets no length limit on the column value.
        /// </summary>
        [StringLength(10)]
        public int? Length { get; set; }

        [StringLength(200)]
        public string LessonTitle { get; set; } = string.Empty;

        [NotMapped]
        public string NativeTitle { get; set; } = string.Empty;   // 本处在填充数据时需等 language 表填充后再处理

        /// <summary>
        /// New rows default to Article unless the type is set.
        /// </summary>
        public LessonType LessonType { get; set; } = LessonType.Article;  // 默认设置为一篇文章，课为其子表。


        // 3. 学习定位与语言与继承            
        [StringLength(10)]
        public string Level { get; set; } = string.Empty;   // 难度 A1 A2 B1 B2 C1 C2 en-1 n5等至今未做在 Language 表中建立相关表的处理，用时再定

        [StringLength(200)]
        public string? SourceUrl { get; set; } = string.Empty;  // 来源 Youtube, Nhk, Bbc, Conversa等

        [StringLength(10)]
        public string? Duration { get; set; } = string.Empty;  // 视频时长, 源自 Conversa，公司视频是短的，full 类为统计全部视频的分钟之和相加

        [StringLength(20)]
        public string? VideoId { get; set; } = string.Empty;     // 视频 ID, 源自 Conversa，公司视频也有，full 类为统计全部视频的分钟之和相加

        // 为页面显示课程方便专门定义  sentences课程拥有的课。第一期视频课具有，第二期开始Scene等也有
        public string? Hashtags { get; set; } = string.Empty;

        // 行级继承、透明传递、自动展开
        public string? Memo { get; set; } = string.Empty;

        /// <summary>
        /// New rows default to "en" when no target language is given.
        /// </summary>
        [StringLength(10)]
        public string LangTarget { get; set; } = "en";    // 习得语言，默认为英语，目前存在大量LEVEL中的语言，待后续统一修改

        /// <summary>
        /// Not stored; it defaults to the current thread culture name, so the value depends on the
        /// machine that creates the object.
        /// </summary>
        [NotMapped]
        [StringLength(10)]
        public string? LangNative { get; set; } = CultureInfo.CurrentCulture.Name;     // 母语

        [StringLength(10)]
        public string? CategoryID { get; set; } = "";  // 公司管理分类，私有准内部使用

        [StringLength(10)]
        public string? RoleID { get; set; } = "";      // 体系。如男厕、相亲体系。2026/1/26 改为“自由 | 男厕

        [StringLength(100)]
        public string? CoverImg { get; set; }   // 封面图路径

        public VisibilityLevel Visibility { get; set; } = VisibilityLevel.Private;


        // 4. 审计与状态
        [StringLength(10)]
        public string? CreatedBy { get; set; }        // 创建人
        [StringLength(10)]
        public string? UpdatedBy { get; set; }        // 更新人
        [StringLength(10)]
        public string? OwnerId { get; set; }          // 公司拥有者，课程专用
        [StringLength(10)]
        public string? Auditor { get; set; }         // 审核人
        /// <summary>
        /// A stored counter; it changes only when code updates it, not when lesson_like rows are
        /// added.
        /// </summary>
        public int LikeCount { get; set; } = 0;           // 点赞数

        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// Soft-delete flag used during sync instead of a physical delete.
        /// </summary>
        public bool IsToDelete { get; set; } = false;

        public DateTime? SyncedAt { get; set; }               // 本地操作时间
        /// <summary>
        /// Null until the lesson is uploaded.
        /// </summary>
        public DateTime? UploadedAt { get; set; }             // 上传至海明威端时间

        // 10. 关联集合
        public ICollection<LessonItem> Items { get; set; } = new List<LessonItem>(); // 最小科目，包含对话、功能点等
        /// <summary>
        /// Navigation property only; new lessons start with an empty list, so it is never null.
        /// </summary>
        public ICollection<LessonShare> Shares { get; set; } = new List<LessonShare>();  // 分享记录

        // 内部使用变量
        [NotMapped]
        public string TargetContext = string.Empty;   // 序章自动生成，比如 这里演示的是婚礼中的一个片段，请大家注意动作细节。

        /// <summary>
        /// A public field, not a property, and marked NotMapped, so it is never stored.
        /// </summary>
        [NotMapped]
        public string NativeContext = string.Empty;   // 序章自动生成，比如 这里演示的是婚礼中的一个片段，请大家注意动作细节。
    }
}
