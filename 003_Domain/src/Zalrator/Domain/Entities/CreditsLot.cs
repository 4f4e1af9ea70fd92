/*
 * Maps the credits_lot table. It holds only its 36-character lot key.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zalrator.Domain.Entities
{
    [Table("credits_lot")]
    public class CreditsLot
    {
        [Key, StringLength(36)]
        public string LotUid { get; set; } = null!;
    }
}
