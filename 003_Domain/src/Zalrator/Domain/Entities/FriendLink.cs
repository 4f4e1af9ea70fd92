/*
 * Maps one row of the friend_link table. A row is a directed request from one user to another,
 * with its status. The row holds the request, response and block times, who blocked, and an
 * optional note. Two navigation properties expose both users as Friend rows.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zalrator.Domain.Entities
{
    /// <summary>A friend request from Requester to Addressee and its answer.</summary>
    [Table("friend_link")]
    public class FriendLink
    {
        [Key, StringLength(36)]
        public string LinkUid { get; set; } = null!;

        [Required, StringLength(10)]
        public string RequesterUserId { get; set; } = null!;

        [Required, StringLength(10)]
        public string AddresseeUserId { get; set; } = null!;

        /// <summary>
        /// Status is a FriendStatus value. The timestamps below are filled as the link changes
        /// state.
        /// </summary>
        public FriendStatus Status { get; set; }

        /// <summary>
        /// RequestedAt defaults to construction time. RespondedAt and BlockedAt stay null until
        /// assigned.
        /// </summary>
        public DateTime RequestedAt { get; set; } = DateTime.UtcNow;
        public DateTime? RespondedAt { get; set; }
        public DateTime? BlockedAt { get; set; }

        [StringLength(36)]
        public string? BlockedByUserId { get; set; }

        public string? Note { get; set; }

        public bool IsToDelete { get; set; }
        public DateTime? SyncedAt { get; set; }
        public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// These carry no ForeignKey attribute in this class.
        /// </summary>
        public Friend Requester { get; set; } = null!;
        public Friend Addressee { get; set; } = null!;
    }
}
