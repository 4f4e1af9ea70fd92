/*
 * Defines the learning_book row: a nullable string key, the owner, the target language and a
 * title. It carries archive and soft-delete flags, a visibility defaulting to Private and UTC
 * audit times. Shares starts as an empty list, so callers can add share rows without a null check.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zalrator.Domain.Entities
{
    /// <summary>
    /// 学习本（课程/场景/话题），仅在本地跨端同步，不上云。
    /// 用户可以创建多个学习本，每个学习本可选择不同的目标语言。
    /// 用户的学习本可在用户本地数据库及用户的 Infoset 云数据库同步。用户的学习本也可上传到海明威端。
    /// </summary>
    [Table("learning_book")]
    public class LearningBook
    {
        // 1. 主键与基础标识
        [Key]
        [StringLength(36)]
        public string? LBUid { get; set; }

        /// <summary>
        /// Uses the same 10-character limit as the user id fields on the other entities here.
        /// </summary>
        [StringLength(10)]
        public string? UserId { get; set; }

        /// <summary>
        /// Allows 20 characters, wider than the 10 used for Code on the Language entity.
        /// </summary>
        [StringLength(20)]
        public string? LangTarget { get; set; }

        [StringLength(50)]
        public string? Title { get; set; }

        public bool IsArchived { get; set; }          // 是否已归档
        /// <summary>
        /// IsDeleted and IsToDelete are separate flags, and both default to false.
        /// </summary>
        public bool IsDeleted { get; set; }           // 软删除标记

        // 审计字段（底线 + 填写人，非关系）
        public string? CreatedBy { get; set; }              // 创建人
        /// <summary>
        /// CreatedBy and UpdatedBy have no length limit here, unlike UserId.
        /// </summary>
        public string? UpdatedBy { get; set; }              // 更新人

        // 3. 审计与状态
        public VisibilityLevel Visibility { get; set; } = VisibilityLevel.Private;
        /// <summary>
        /// Both default to the UTC time at construction.
        /// </summary>
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;

        public bool IsToDelete { get; set; } = false;

        public DateTime? SyncedAt { get; set; }               // 本地操作时间

        // 共享关系（企业版），可选，用于跟踪共享给多个用户的情况。成员关系表
        public ICollection<LearningBookShare> Shares { get; set; } = new List<LearningBookShare>(); // 共享给企业内部成员
    }
}
