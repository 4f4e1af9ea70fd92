using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zalrator.Domain.Entities
{
    /// <summary>會員方案歷史紀錄（訂閱異動軌跡：初訂/升級/續費/取消/過期/退款）</summary>
    [Table("user_subscription_history")]
    public class UserSubscriptionHistory
    {
        /// <summary>PK</summary>
        [Key, MaxLength(36)]
        public string Uid { get; set; } = Guid.NewGuid().ToString();

        /// <summary>使用者 ID</summary>
        [Required, MaxLength(450)]
        public string UserId { get; set; } = null!;

        /// <summary>[FK="目前方案引用"]</summary>
        [ForeignKey(nameof(PlanCode))]
        public MembershipPlan? Plan { get; set; }

        /// <summary>方案代碼 (STD-M / PRO-Y …)</summary>
        [Required, MaxLength(20)]
        public string PlanCode { get; set; } = string.Empty;

        /// <summary>冗餘方案 ID (方便快速查詢)</summary>
        [MaxLength(20)]
        public string? PlanId { get; set; }

        /// <summary>效力開始</summary>
        public DateTimeOffset StartedAt { get; set; } = DateTimeOffset.UtcNow;

        /// <summary>效力結束（null = 目前仍有效）</summary>
        public DateTimeOffset? EndedAt { get; set; }

        /// <summary>訂閱狀態</summary>
        public SubscriptionStatus Status { get; set; } = SubscriptionStatus.Pending;

        /// <summary>訂閱時是否啟用自動續費</summary>
        public bool IsAutoRenew { get; set; }

        /// <summary>綠界 / 藍新 訂閱令舉 Token</summary>
        public string? NewebPayCardToken { get; set; }

        /// <summary>付款通道 (e.g. "ECPay"/"NewebPay"/"Stripe")</summary>
        [MaxLength(50)]
        public string? PaymentProvider { get; set; }

        /// <summary>付款通道的交易編號</summary>
        [MaxLength(100)]
        public string? PaymentTransactionId { get; set; }

        /// <summary>外部訂閱單號 (Merchant Sub ID)</summary>
        public string? ExternalSubId { get; set; }

        /// <summary>紀錄建立時間</summary>
        public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.UtcNow;

        /// <summary>最後更新時間</summary>
        public DateTimeOffset UpdatedAt { get; set; } = DateTimeOffset.UtcNow;
    }
}
