/*
 * Stores a sign-in ticket for a user that is valid until ExpiresAt, with Consumed and ConsumedAt
 * recording its use. ExpiresAt has no default, so a ticket constructed without it holds
 * DateTime.MinValue.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zalrator.Domain.Entities
{
    [Table("sso_ticket")]
    public class SsoTicket
    {
        [Key]
        [StringLength(64)]
        public string TicketId { get; set; } = null!;

        [Required]
        [StringLength(36)]
        public string UserId { get; set; } = null!;

        public DateTime ExpiresAt { get; set; }
        public bool Consumed { get; set; }
        public DateTime? ConsumedAt { get; set; }

        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    }
}
