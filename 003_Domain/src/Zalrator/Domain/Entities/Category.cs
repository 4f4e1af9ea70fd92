/*
 * Maps one row of the category table. It has a numeric key, a separate string CategoryID, a
 * display name in a given language, and a sort position.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zalrator.Domain.Entities
{
    [Table("category")]
    public class Category
    {
        [Key]
        public int Id { get; set; }

        /// <summary>
        /// This is distinct from the Id key. It is limited to 30 characters.
        /// </summary>
        [Required, StringLength(30)]
        public string CategoryID { get; set; } = null!;

        [Required, StringLength(100)]
        public string CategoryName { get; set; } = null!;

        [Required, StringLength(10)]
        public string Lang { get; set; } = null!;

        /// <summary>
        /// OrderNo is the category's sort position. It has no default beyond zero.
        /// </summary>
        public int OrderNo { get; set; }

        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        /// <summary>
        /// Both timestamps start at construction time. Nothing here changes UpdatedAt later.
        /// </summary>
        public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;
    }
}
