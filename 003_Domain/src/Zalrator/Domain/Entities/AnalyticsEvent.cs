/*
 * Maps one row of the analytics_event table. The row holds an event name of up to 100 characters,
 * an optional user and a creation time.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zalrator.Domain.Entities
{
    [Table("analytics_event")]
    public class AnalyticsEvent
    {
        /// <summary>
        /// Under the usual EF Core convention, this long key is generated by the database when the
        /// row is added.
        /// </summary>
        [Key]
        public long Id { get; set; }

        public string? UserId { get; set; }

        [Required, StringLength(100)]
        public string EventName { get; set; } = null!;

        public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.UtcNow;
    }
}
