/*
 * Entity mapped to learning_book_share, with one row for each book, owner and target friend.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zalrator.Domain.Entities
{
    /// <summary>A learning book that its owner shares with one friend.</summary>
    [Table("learning_book_share")]
    public class LearningBookShare
    {
        [Key, StringLength(36)]
        public string ShareUid { get; set; } = null!;

        /// <summary>
        /// Unlike LessonShare, the book id has no navigation property here.
        /// </summary>
        [Required, StringLength(36)]
        public string LBUid { get; set; } = null!;

        [Required, StringLength(10)]
        public string OwnerUserId { get; set; } = null!;

        [Required, StringLength(10)]
        public string TargetUserId { get; set; } = null!;

        public bool IsToDelete { get; set; }
        /// <summary>
        /// SyncedAt is null until something sets it, and the two stamps below take UTC at
        /// construction.
        /// </summary>
        public DateTime? SyncedAt { get; set; }
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// Joins TargetUserId to the key of a Friend.
        /// </summary>
        [ForeignKey(nameof(TargetUserId))]
        public Friend TargetUser { get; set; } = null!;
    }
}
