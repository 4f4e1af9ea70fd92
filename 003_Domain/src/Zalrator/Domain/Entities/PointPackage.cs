/*
 * Defines a purchasable credit package keyed by PackageCode, with the number of Credits it grants
 * and its Price in Currency. IsActive defaults to false, so a newly constructed package stays
 * inactive until the flag is set explicitly.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zalrator.Domain.Entities
{
    [Table("point_package")]
    public class PointPackage
    {
        [Key]
        [MaxLength(20)]
        public string PackageCode { get; set; } = null!;

        [MaxLength(30)]
        public string Name { get; set; } = null!;

        public int Credits { get; set; }
        public decimal Price { get; set; }

        [MaxLength(3)]
        public string Currency { get; set; } = "TWD";

        public bool IsActive { get; set; }

        public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.UtcNow;
        public DateTimeOffset UpdatedAt { get; set; } = DateTimeOffset.UtcNow;
    }
}
