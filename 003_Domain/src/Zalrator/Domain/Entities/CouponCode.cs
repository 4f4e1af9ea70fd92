/*
 * Maps the coupon_code table. Its only column is the code itself, used as the key.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zalrator.Domain.Entities
{
    [Table("coupon_code")]
    public class CouponCode
    {
        [Key, StringLength(50)]
        public string Code { get; set; } = null!;
    }
}
