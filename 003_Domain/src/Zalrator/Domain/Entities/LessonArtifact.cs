using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zalrator.Domain.Entities
{
    /// <summary>
    /// 生成式产物统一记录器
    /// 用于存储课程、课程项等生成的HTML产物及其元数据
    /// </summary>
    [Table("lesson_artifact")]
    public class LessonArtifact
    {
        /// <summary>
        /// 主键，新生成UUID
        /// </summary>
        [Key]
        public Guid ArtifactId { get; set; } = Guid.NewGuid();

        /// <summary>
        /// 课程UID，外键引用
        /// </summary>
        [Required]
        [MaxLength(64)]
        public string LessonUid { get; set; } = null!;

        /// <summary>
        /// 课程项UID，外键引用
        /// </summary>
        [MaxLength(64)]
        public string? LessonItemUid { get; set; }

        /// <summary>
        /// 产物类型，如词卡、歌词、插画、讯飞文本
        /// </summary>
        public LessonArtifactType Type { get; set; } = LessonArtifactType.Unknown;

        /// <summary>
        /// 目标语言代码
        /// </summary>
        [MaxLength(16)]
        public string Lang { get; set; } = "en";

        /// <summary>
        /// 生成数据JSON，无法归入其他表的键值对
        /// </summary>
        public string DataJson { get; set; } = "{}";

        /// <summary>
        /// 生成的完整HTML内容
        /// </summary>
        public string? HtmlBody { get; set; }

		/// <summary>
		/// 生成的内容转化后的 JSON，例如 词卡、讯飞评测语音片段、图像片段的 JSON
        /// 语音转写为文本，AI 生成的文本及 JSON 储存于本栏，供检索或后续编辑等用途
		/// </summary>
		public string? MetadataJson { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    }
}
