using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zalrator.Domain.Entities
{
    /// <summary>One movement of a user's credits; a ReferenceUid is recorded at most once.</summary>
    [Table("credit_transaction")]
    public class CreditTransaction
    {
        [Key, StringLength(36)]
        public string TxnUid { get; set; } = null!;

        [Required]
        public string UserId { get; set; } = null!;

        public string? Reason { get; set; }
        public string? Note { get; set; }
        public string? ReferenceUid { get; set; }

        /// <summary>Credits added (positive) or used (negative), and the balance it left.</summary>
        public decimal Delta { get; set; }
        public decimal BalanceAfter { get; set; }
        public CreditSource Source { get; set; }
        public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.UtcNow;
    }
}
