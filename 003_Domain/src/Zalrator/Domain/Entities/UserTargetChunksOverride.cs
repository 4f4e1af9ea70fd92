using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zalrator.Domain.Entities
{
    /// <summary>
    /// 本类为本地临时缓存数据库，实现课文 Override 功能
    /// TargetChunks 覆盖（修正）规则（无状态纠错模式）：
    ///     - 本地数据库为唯一权威
    ///     - 不等待服务器确认
    ///     - 不实现多版本共存
    ///     - 服务器仅作为：
    ///       1) 多端同步中转
    ///       2) 数据备份
    ///       3) 支持层过滤
    ///
    /// 逻辑规则：
    ///     1. flow_uid + text_index 构成唯一键
    ///     2. 同一用户、同一唯一键最多保留一条当前版本
    ///     3. Create：
    ///          - 若唯一键已存在 → 覆盖 TargetChunks
    ///          - 若不存在 → 新增记录
    ///     4. Delete：不可执行物理 DELETE，只能执行逻辑 DELETE
    ///     5. 不再维护 ServerState
    ///     6. ToDelete 状态表示“本地已删除，待服务器确认”
    ///     7. 如服务器无法确认删除，可通过 overridesequence 的序列实现冲突解决。
    /// </summary>
    [Table("user_target_chunks_override")]
    public class UserTargetChunksOverride
    {
        // 1. 主键，使用自增 Guid（或 Snowflake，但课程已经生成的 L_1776100898X458 就是 Snowflake 编码，可统一）
        [Key]
        public string RowUid { get; set; } = Guid.NewGuid().ToString();


        // 2. 唯一键字段：同一用户 + flow + text 只允许一份 TargetChunks 覆盖
        [Required]
        public string UserId { get; set; } = string.Empty;   // 不可为空

        /// <summary>
        /// Not Required; it may be empty.
        /// </summary>
        [StringLength(36)]
        public string LessonUid { get; set; } = string.Empty;   // 与 session.flow_uid 同义

        /// <summary>
        /// Required; with UserId it forms the key of one override per user and item.
        /// </summary>
        [Required]
        public string LessonItemUid { get; set; } = string.Empty;   // 与 session.text_index 同义


        // 3. Override 内容
        public string? TargetChunks { get; set; }


        // 5. 审计字段（因当前字段可永久删除，故增加审计字段）
        public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// Null while the override is live.
        /// </summary>
        public DateTime? DeletedAt { get; set; }

        /// <summary>
        /// Logical delete only; the row stays until the server confirms.
        /// </summary>
        public bool IsToDelete { get; set; } = false;

        public DateTime? SyncedAt { get; set; }
    }
}
