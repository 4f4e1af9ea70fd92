/*
 * Entity mapped to invitation: who sent it, keyed by InvitationUid, with an optional invitee
 * email.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zalrator.Domain.Entities
{
    [Table("invitation")]
    public class Invitation
    {
        [Key, StringLength(36)]
        public string InvitationUid { get; set; } = null!;

        [Required]
        public string InviterUserId { get; set; } = null!;

        public string? InviteeEmail { get; set; }
    }
}
