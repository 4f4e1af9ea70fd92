/*
 * Entity for one hashtag, keyed by TagUid; unlike the other entities it has no Table attribute.
 */
using System.ComponentModel.DataAnnotations;

namespace Zalrator.Domain.Entities
{
    /// <summary>A hashtag as lessons use it; TagKey is the normalized text (HashtagHelper.NormalizeKey).</summary>
    public class Hashtag
    {
        [Key, StringLength(36)]
        public string TagUid { get; set; } = null!;

        [Required, StringLength(100)]
        public string TagKey { get; set; } = null!;

        [Required, StringLength(100)]
        public string TagText { get; set; } = null!;

        [StringLength(10)]
        public string? Lang { get; set; }

        [StringLength(100)]
        public string? GroupKey { get; set; }

        /// <summary>
        /// A plain int that starts at 0, and nothing here changes it.
        /// </summary>
        public int UsageCount { get; set; }
    }
}
