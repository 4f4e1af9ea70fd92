/*
 * Caches a translation of SourceText from FromLang to ToLang under a 64-character CacheKey,
 * together with the Model and Provider that produced it, with Provider defaulting to "azure".
 * HitCount starts at 0 and LastHitAt at construction time; this class never changes either, so
 * tracking reuse depends on the code that serves an entry updating both.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zalrator.Domain.Entities
{
    [Table("translated_text_cache")]
    public class TranslatedTextCache
    {
        [Key]
        [StringLength(64)]
        public string CacheKey { get; set; } = null!;

        [Required]
        [StringLength(20)]
        public string FromLang { get; set; } = null!;

        [Required]
        [StringLength(20)]
        public string ToLang { get; set; } = null!;

        [Required]
        public string SourceText { get; set; } = null!;

        [Required]
        public string TranslatedText { get; set; } = null!;

        [StringLength(64)]
        public string? Model { get; set; }

        [StringLength(10)]
        public string? CreatedBy { get; set; }

        [StringLength(10)]
        public string? UpdatedBy { get; set; }

        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;

        public int HitCount { get; set; } = 0;
        public DateTime LastHitAt { get; set; } = DateTime.UtcNow;
        [Required]
        [StringLength(32)]
        public string Provider { get; set; } = "azure";
    }
}
