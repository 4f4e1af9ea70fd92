/*
 * Defines the lesson_item row, one line of a lesson. An item can belong to a lesson through
 * LessonUid and to another item through SentenceItemUid, so items form a tree under a sentence.
 * Both navigations and SourceEntity are marked JsonIgnore, so a serialised item omits its parents.
 * Target is computed from the stored TargetChunks. Native, NativeVoice and NativeChunks are
 * unmapped and must be filled in code.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace Zalrator.Domain.Entities
{
    [Table("lesson_item")]
    public class LessonItem
    {
        // 1. 主键与所属课程
        [Key]
        [StringLength(36)]
        public string LessonItemUid { get; set; } = Guid.NewGuid().ToString()!;

        /// <summary>
        /// Nullable, so an item can exist without a parent lesson.
        /// </summary>
        [StringLength(36)]
        public string? LessonUid { get; set; }   // 父级课程UID

        /// <summary>
        /// JsonIgnore keeps the parent lesson out of JSON output, so Lesson.Items and this back
        /// reference do not serialise each other in a loop.
        /// </summary>
        [ForeignKey("LessonUid")]
        [JsonIgnore]
        public Lesson? Lesson { get; set; }

        [StringLength(36)]
        public string? SentenceItemUid { get; set; }  // 父级句子UID，page2 场景中会用到，包括 scenes（场景）、actions（动作）、masters（名人）等老师的中文解析

        /// <summary>
        /// This is a self-reference: the parent sentence is another LessonItem row.
        /// </summary>
        [ForeignKey("SentenceItemUid")]
        [JsonIgnore]
        public LessonItem? Sentence { get; set; }  // 父级句子UID，page2 场景中会用到，包括 scenes（场景）、actions（动作）、masters（名人）等老师的中文解析


        // 2. 排序与类型
        [NotMapped]
        [StringLength(30)]
        [JsonIgnore]
        public object? SourceEntity { get; set; }

        [StringLength(10)]
        public string Timeline { get; set; } = string.Empty;   // 时间轴

        /// <summary>
        /// SourceTable and SourceId default to empty strings rather than null.
        /// </summary>
        [StringLength(30)]
        public string SourceTable { get; set; } = "";   // 由于移除了对 Sentences 表的依赖，将增加体积问题，且 Page2 的场景和功能（功能点等）的标记建立索引问题

        [StringLength(64)]
        public string SourceId { get; set; } = "";      // 随同来源表的 UID 加入了一个 parent_sentence_uid

        [StringLength(30)]
        public string Speaker { get; set; } = string.Empty;    // 说话人/讲解身份

        public LessonItemType ItemType { get; set; }           // 对话类，旁白类

        public int OrderNo { get; set; }                       // 同一父课程/句子下序号，空缺序号表示关联子项，类似男厕课一级课

        public PronunciationType PronunciationType { get; set; }  // 发音类型，仅在 ItemType 为 Pronunciation 时有效

        public PhraseType PhraseType { get; set; }

        // 3. 目标语句
        [StringLength(50)]
        public string TargetVoice { get; set; } = "";

        /// <summary>
        /// Target treats the full-width slash '／' in this value as the chunk separator. The value
        /// is limited to 500 characters.
        /// </summary>
        [StringLength(500)]
        public string TargetChunks { get; set; } = string.Empty;
		/// <summary>
		/// Read-only and unmapped, so it is recomputed on every read and never stored.
		/// </summary>
		[NotMapped]
		public string Target
		{
			get
			{
				// Both null and empty give an empty string, so callers never receive null.
				if (string.IsNullOrEmpty(TargetChunks))
				{
					return string.Empty;
				}

				// 将所有全角斜杠替换为半角空格
				return TargetChunks.Replace("／", " ");
			}
		}

		[StringLength(200)]
        public string? Lemma { get; set; }    // 原形词（词卡合体用）

        // 4. 母语句
        [NotMapped]
        public string Native { get; set; } = "";

        /// <summary>
        /// NativeVoice and NativeChunks are unmapped with empty defaults, so they stay empty until
        /// set in code.
        /// </summary>
        [NotMapped]
        public string NativeVoice { get; set; } = "";

        [NotMapped]
        public string NativeChunks { get; set; } = "";

        // 5. 难度与媒体
        [StringLength(10)]
        public string Level { get; set; } = "";

        [StringLength(100)]
        public string? AudioPath { get; set; }  // 音频路径

        [StringLength(100)]
        public string? ImagePath { get; set; }  // 配图路径（插图）

        // 6. 审计字段
        [StringLength(10)]
        public string? OwnerId { get; set; }          // 拥有者
        [StringLength(10)]
        public string? CreatedBy { get; set; }        // 创建人
        [StringLength(10)]
        public string? UpdatedBy { get; set; }        // 更新人
		/// <summary>
		/// CreatedAt and UpdatedAt both default to the UTC time at construction.
		/// </summary>
		public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// Pending-delete flag; it defaults to false, and the row is still stored while it is set.
        /// </summary>
        public bool IsToDelete { get; set; } = false;

        public DateTime? SyncedAt { get; set; }               // 本地操作时间
        public DateTime? UploadedAt { get; set; }             // 上传至海明威端时间
    }
}
