/*
 * Stores a publisher keyed by a caller-assigned PublisherId of up to ten characters, with its
 * members reached through the Members collection. IsToDelete flags a row for removal while it
 * stays in the table, and SyncedAt and UploadedAt stay null until they are set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zalrator.Domain.Entities
{
    [Table("publisher")]
    public class Publisher
    {
        [Key]
        [StringLength(10)]
        public string PublisherId { get; set; } = null!;

        [Required]
        [StringLength(100)]
        public string Name { get; set; } = string.Empty;

        [StringLength(500)]
        public string? Memo { get; set; }

        public bool IsToDelete { get; set; }
        public DateTime? SyncedAt { get; set; }
        public DateTime? UploadedAt { get; set; }

        /// <summary>
        /// Both timestamps are nullable but default to the UTC time at construction.
        /// </summary>
        public DateTime? CreatedAt { get; set; } = DateTime.UtcNow;
        public DateTime? UpdatedAt { get; set; } = DateTime.UtcNow;

        public ICollection<PublisherMember> Members { get; set; } = new List<PublisherMember>();
    }
}
