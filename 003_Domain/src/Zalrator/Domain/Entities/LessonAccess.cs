using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zalrator.Domain.Entities
{
    /// <summary>
    /// 课程访问权限表：允许用户访问或编辑他人创建的课程。
    /// 通过此表可以实现：
    /// - 多人协作编辑课程
    /// - 课程所有权转让
    /// - 按受众（全体、单个用户、1年级）管理访问权限
    /// <para>注：设置功能 services/users/me/shared-lessons.js 用于获取当前用户有权访问的所有课程。
    /// 要获取某个学习本已共享的共享成员，可继续阅读 LearningBookShare 类。</para>
    /// </summary>
    [Table("lesson_access")]
    public class LessonAccess
    {
        // 1. 主键
        [Key]
        [StringLength(36)]
        public string AccessUid { get; set; } = Guid.NewGuid().ToString()!;

        // 2. 课程与用户关联
        /// <summary>
        /// 课程UID，指向 lesson.LessonUid
        /// </summary>
        [Required]
        [StringLength(36)]
        public string LessonUid { get; set; } = null!;

        /// <summary>
        /// 被授权访问的用户ID，指向 user_info.UserId
        /// </summary>
        [Required]
        [StringLength(10)]
        public string GrantedToUserId { get; set; } = null!;

        /// <summary>
        /// 访问权限类型
        /// </summary>
        public LessonAccessType AccessType { get; set; } = LessonAccessType.Use;

        /// <summary>
        /// 授权人（谁给的权限）
        /// </summary>
        [Required]
        [StringLength(10)]
        public string GrantedByUserId { get; set; } = null!;

        /// <summary>
        /// 授权时间
        /// </summary>
        public DateTime GrantedAt { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// 过期时间（为 null 表示永久有效）
        /// </summary>
        public DateTime? ExpiresAt { get; set; }

        /// <summary>
        /// 备注说明（如："期末考试必读课程"）
        /// </summary>
        [StringLength(200)]
        public string? Note { get; set; }

        // 4. 数据同步
        /// <summary>
        /// 本地操作时间
        /// </summary>
        public DateTime? SyncedAt { get; set; }

        /// <summary>
        /// 上传至海明威端的时间
        /// </summary>
        public DateTime? UploadedAt { get; set; }

        // 3. 审计字段
        public DateTime? CreatedAt { get; set; } = DateTime.UtcNow;
        /// <summary>
        /// Nullable here, unlike most tables, though it still defaults to UTC at construction.
        /// </summary>
        public DateTime? UpdatedAt { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// 可选导航属性：关联的课程实体
        /// </summary>
        [ForeignKey(nameof(LessonUid))]
        public Lesson? Lesson { get; set; }

        /// <summary>
        /// Soft-delete flag; expired grants (ExpiresAt in the past) are not flagged by this entity
        /// itself.
        /// </summary>
        public bool IsToDelete { get; set; } = false;
    }
}
