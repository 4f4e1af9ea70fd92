/*
 * Links one user to one publisher with a Role, using PublisherId as the foreign key behind the
 * Publisher navigation. Each new row gets a fresh GUID as Uid, so the key alone does not stop two
 * rows for the same PublisherId and UserId.
 */
using Zalrator.Domain.Enums;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zalrator.Domain.Entities
{
    [Table("publisher_member")]
    public class PublisherMember
    {
        /// <summary>
        /// Guid.NewGuid().ToString() yields the 36-character hyphenated form, which exactly fills
        /// StringLength(36).
        /// </summary>
        [Key]
        [StringLength(36)]
        public string Uid { get; set; } = Guid.NewGuid().ToString();

        [Required]
        [StringLength(10)]
        public string PublisherId { get; set; } = null!;

        [Required]
        [StringLength(10)]
        public string UserId { get; set; } = null!;

        public PublisherMemberRole Role { get; set; }

        public bool IsToDelete { get; set; }
        public DateTime? SyncedAt { get; set; }
        public DateTime? UploadedAt { get; set; }

        public DateTime? CreatedAt { get; set; } = DateTime.UtcNow;
        public DateTime? UpdatedAt { get; set; } = DateTime.UtcNow;

        [ForeignKey(nameof(PublisherId))]
        public Publisher Publisher { get; set; } = null!;
    }
}
