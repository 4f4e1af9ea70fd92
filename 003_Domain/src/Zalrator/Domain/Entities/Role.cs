/*
 * Stores role names with Lang and RoleID as separate columns next to an integer Id, so the same
 * RoleID may appear in several rows with different Lang values, ordered by OrderNo. Id has no
 * [Key] attribute and becomes the key by Entity Framework's naming convention.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zalrator.Domain.Entities
{
    [Table("role")]
    public class Role
    {
        public int Id { get; set; }

        [StringLength(10)]
        public string? Lang { get; set; }

        [StringLength(20)]
        public string? RoleID { get; set; }

        [StringLength(100)]
        public string RoleName { get; set; } = null!;

        public int OrderNo { get; set; }

        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;
    }
}
