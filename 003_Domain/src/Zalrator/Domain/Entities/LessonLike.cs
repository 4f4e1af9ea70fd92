using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zalrator.Domain.Entities
{
    /// <summary>
    /// 课程点赞表：用于记录用户对课程的点赞行为。
    /// 说明：
    /// - 每个用户对同一课程只能点赞一次（通过 LessonUid + UserId 唯一约束）
    /// - 点赞支持取消（可通过物理删除或加 IsActive 字段扩展）
    /// - 可用于统计课程热度、支持排序和推荐算法
    /// </summary>
    [Table("lesson_like")]
    public class LessonLike
    {
        /// <summary>
        /// 点赞记录ID（主键）
        /// </summary>
        [Key]
        public string LikeUid { get; set; } = Guid.NewGuid().ToString();

        /// <summary>
        /// 被点赞的课程UID
        /// </summary>
        public string? LessonUid { get; set; }

        /// <summary>
        /// 点赞的用户ID
        /// </summary>
        [StringLength(10)]
        public string? UserId { get; set; }

        /// <summary>
        /// 点赞时间（UTC）
        /// </summary>
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    }
}
