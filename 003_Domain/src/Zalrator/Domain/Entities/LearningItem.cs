/*
 * Defines the learning_item row, which links one entry of a learning book to its source record.
 * LBUid is the foreign key behind the optional Book navigation. SourceTable and SourceId name the
 * source row only as plain strings, with no mapped relation. SourceEntity is an unmapped object
 * slot for holding that source once loaded.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zalrator.Domain.Entities
{
    /// <summary>
    /// 学习单元。学习本的基本单位，与源数据（视频/课程/场景/话题）一对一关联。
    /// 用户可上传自己的视频创建课程，或从百万视频中选择视频/课程/场景/话题加入学习本，
    /// 学习本中的每一个条目都对应一个学习单元（LearningItem）。
    /// </summary>
    [Table("learning_item")]
    public class LearningItem
    {
        // 1. 主键部分
        [Key]
        [StringLength(36)]
        public string LearningItemUid { get; set; }

        /// <summary>
        /// Defaults to an empty string rather than null, even though the type is nullable.
        /// </summary>
        [StringLength(10)]
        public string? UserId { get; set; } = "";

        /// <summary>
        /// This field is independent of the book's LangTarget; nothing here ties the two together.
        /// </summary>
        [StringLength(10)]
        public string? TargetLang { get; set; }


        // 对应 learning_book.LBUid
        [StringLength(36)]
        public string LBUid { get; set; }

        // 外键关联（可选，方便级联删除与查询）
        [ForeignKey(nameof(LBUid))]
        public LearningBook? Book { get; set; }


        /// <summary>
        /// 源数据表名称（例如 lesson_lesson、lesson_sentence）
        /// </summary>
        [StringLength(20)]
        public string? SourceTable { get; set; }

        /// <summary>
        /// 源数据表中对应记录的 UID
        /// 注： SourceEntityUid 会和 Table 中的 lesson_uid、lesson_sentence_uid 等相同。
        /// </summary>
        [StringLength(36)]
        public string? SourceId { get; set; }


        // 延迟加载的源实体，作为补充能改善性能
        [NotMapped]
        public object SourceEntity { get; set; }


        // 4. 核心业务数据（Logic Fields）
        public int SourceType { get; set; }

        public bool HasQuiz { get; set; } = false;     // 是否含有测验（选填/拼图）。用于显示 “内含 2 个测验” 徽标
        public string? CreatedBy { get; set; }        // 创建人
        public string? UpdatedBy { get; set; }        // 更新人

        /// <summary>
        /// IsArchived and IsToDelete are independent; archiving does not mark a row for deletion.
        /// </summary>
        public bool IsArchived { get; set; }          // 是否已归档
        public bool IsToDelete { get; set; } = false;

        // 6. 时间（Time）
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        /// <summary>
        /// CreatedAt and UpdatedAt both default to the UTC time at construction.
        /// </summary>
        public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;

        public DateTime? SyncedAt { get; set; }               // 本地操作时间
    }
}
