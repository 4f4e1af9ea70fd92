/*
 * Maps one row of the friend table. It is keyed by a 10-character user id and holds the display
 * name, email and optional time zone.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zalrator.Domain.Entities
{
    [Table("friend")]
    public class Friend
    {
        /// <summary>
        /// This key is the 10-character user id that FriendLink's requester and addressee columns
        /// refer to.
        /// </summary>
        [Key, StringLength(10)]
        public string UserId { get; set; } = null!;

        [Required, StringLength(30)]
        public string DisplayName { get; set; } = null!;

        [Required, StringLength(50)]
        public string Email { get; set; } = null!;

        [StringLength(50)]
        public string? TimeZoneId { get; set; }

        /// <summary>
        /// IsToDelete and SyncedAt are plain columns. UpdatedAt is set only at construction here.
        /// </summary>
        public bool IsToDelete { get; set; }
        public DateTime? SyncedAt { get; set; }
        public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;
    }
}
