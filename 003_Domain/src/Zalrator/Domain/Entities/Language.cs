/*
 * Defines the language table row as a data-annotation mapped entity. It holds a GUID string key,
 * two short codes, a required display name, four selectability flags with a sort order, and UTC
 * audit and sync fields.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace Zalrator.Domain.Entities
{
    [Table("language")]
    public class Language
    {
        // 1. 主键部分
        [Key]
        [StringLength(36)]
        public string Uid { get; set; } = Guid.NewGuid().ToString();


        [StringLength(10)]
        public string DisplayCode { get; set; }

        [StringLength(10)]
        public string Code { get; set; }

        /// <summary>
        /// Required, so an empty Display fails validation, because Required rejects empty strings
        /// by default.
        /// </summary>
        [Required]
        [StringLength(30)]
        public string Display { get; set; }

        /// <summary>
        /// The four flags are independent, so one language can be offered for several roles at
        /// once.
        /// </summary>
        public bool IsAppSelectable { get; set; }
        public bool IsTargetSelectable { get; set; }
        public bool IsNativeSelectable { get; set; }
        public bool IsGoodSelectable { get; set; }
        public int SortOrder { get; set; }

        // 3. 审计字段
        public bool IsEnabled { get; set; } = true;

        [StringLength(10)]
        public string? CreatedBy { get; set; }

        /// <summary>
        /// Both timestamps default to the UTC time at construction.
        /// </summary>
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;

        [StringLength(10)]
        public string? UpdatedBy { get; set; }
        public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;

        public bool IsToDelete { get; set; } = false;

        /// <summary>
        /// SyncedAt and UploadedAt have no default and stay null until set.
        /// </summary>
        public DateTime? SyncedAt { get; set; }

        public DateTime? UploadedAt { get; set; }
    }
}
