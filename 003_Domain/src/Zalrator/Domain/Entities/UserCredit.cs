using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zalrator.Domain.Entities
{
    /// <summary>
    /// 使用者點數記錄
    /// 一位使用者只會有一筆積分記錄
    /// </summary>
    [Table("user_credit")]
    public class UserCredit
    {
        /// <summary>
        /// 使用者 ID (Primary Key)
        /// </summary>
        [Key]
        [MaxLength(450)]
        public string UserId { get; set; } = string.Empty;

        /// <summary>
        /// 當前剩餘點數
        /// </summary>
        [Column(TypeName = "decimal(18,6)")]
        public decimal CurrentCredits { get; set; } = 0;

        /// <summary>
        /// 訂閱類型 (e.g. Trial, Pro, Enterprise)
        /// </summary>
        [MaxLength(20)]
        public string? SubscriptionType { get; set; }

        /// <summary>建立時間</summary>
        public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.UtcNow;

        /// <summary>更新時間</summary>
        public DateTimeOffset UpdatedAt { get; set; } = DateTimeOffset.UtcNow;
    }
}
