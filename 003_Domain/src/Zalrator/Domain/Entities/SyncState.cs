/*
 * Keeps LastSyncedAt for each pair of EntityName and ScopeKey. LastSyncedAt has no default, so a
 * new row holds DateTime.MinValue until it is assigned.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zalrator.Domain.Entities
{
    [Table("sync_state")]
    public class SyncState
    {
        [MaxLength(100)]
        public string? EntityName { get; set; } = null!;

        [MaxLength(100)]
        // 可為 null：表示全域；
        public string? ScopeKey { get; set; } = null!;
        public DateTime LastSyncedAt { get; set; }
        public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;
    }
}
