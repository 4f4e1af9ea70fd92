/*
 * Defines the user_native_chunks_override row. It holds one user's replacement native chunking for
 * a lesson item in a given translation language. The row also carries a DeletedAt time, a
 * pending-delete flag and a sync time.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zalrator.Domain.Entities
{
    /// <summary>
    /// 本类为本地临时缓存数据库，记录用户的 Native_chunks 覆盖（修正）内容；
    /// 该字段存储的是词块分割信息，如果不相同，语言学习工作台就会自动分割显示句子内容。
    /// 海明威课文表无此功能，不对应。
    /// </summary>
    [Table("user_native_chunks_override")]
    public class UserNativeChunksOverride
    {
        // 1. 主键
        [Key]
        public string RowUid { get; set; } = Guid.NewGuid().ToString();

        // 2. 唯一键字段：同一用户 + flow + text 只允许一份 Native 覆盖
        [Required]
        public string UserId { get; set; } = string.Empty;

        /// <summary>
        /// Not Required, unlike the other identifying fields, but it defaults to an empty string
        /// and is capped at 36 characters.
        /// </summary>
        [StringLength(36)]
        public string LessonUid { get; set; } = string.Empty;

        /// <summary>
        /// Required with an empty default, so a new row fails validation until this is set.
        /// </summary>
        [Required]
        public string LessonItemUid { get; set; } = string.Empty;

        /// <summary>
        /// TransLang is also Required, so an empty value is rejected the same way.
        /// </summary>
        [Required]
        public string TransLang { get; set; } = string.Empty;

        // 3. Override 内容
        public string? NativeChunks { get; set; }

        // 4. 审计字段
        public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// DeletedAt and IsToDelete are separate; nothing in this type sets one from the other.
        /// </summary>
        public DateTime? DeletedAt { get; set; }

        public bool IsToDelete { get; set; } = false;

        public DateTime? SyncedAt { get; set; }
    }
}
