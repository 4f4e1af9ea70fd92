/*
 * Records one checkout order, keyed by OrderNo, that can carry a subscription-plan part
 * (PlanAmount, BonusCredit) and a point-package part (PackageAmount, Credit) together, the coupon
 * applied to them, and the payment gateway's trade details once it reports back. Status starts as
 * Pending and Method as None until the payment moves on.
 */
using Zalrator.Domain.Enums;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zalrator.Domain.Entities
{
    [Table("payment_order")]
    public class PaymentOrder
    {
        /// <summary>
        /// OrderNo must be assigned by the caller; the null! initializer only silences nullable
        /// warnings, so an order saved without it has a null key.
        /// </summary>
        [Key]
        [MaxLength(36)]
        public string OrderNo { get; set; } = null!;

        [StringLength(10)]
        public string? UserId { get; set; }

        // 付款方式：LinePay、信用卡、ATM、超商
        public PaymentMethod Method { get; set; } = PaymentMethod.None;
        public PaymentStatus Status { get; set; } = PaymentStatus.Pending;

        /// <summary>
        /// PlanCode is computed and not stored, so database queries cannot use it. It takes the
        /// text before the first hyphen of PlanId: "PRO-12" gives "PRO" and "A-B-C" gives "A". An
        /// empty PlanId, or one without a hyphen, gives an empty string.
        /// </summary>
        [NotMapped]
        public string PlanCode => string.IsNullOrEmpty(PlanId) || !PlanId.Contains("-") ? string.Empty : PlanId.Split('-')[0];

        /// <summary>方案原價（SubscriptionPlan.Month1Price 等）</summary>
        public decimal PlanAmount { get; set; }

        /// <summary>方案贈送點數（SubscriptionPlan.Months）</summary>
        public int BonusCredit { get; set; }

        /// <summary>點數加購原價（PointPackage.Price）</summary>
        public decimal PackageAmount { get; set; }

        /// <summary>點數加購基礎點數（PointPackage.Credits）</summary>
        public int Credit { get; set; }

        /// <summary>是否已使用過優惠碼 （折扣後重新回傳價格時不用重複佔用次數）</summary>
        public bool CouponConsumed { get; set; }
        public DateTime? CouponConsumedAt { get; set; }
        public CouponType CouponType { get; set; }

        [Column(TypeName = "decimal(18,2)")]
        public decimal CouponValue { get; set; }
        public int CouponBonusCredit { get; set; }

        /// <summary>方案金額*折扣率，如果折扣率100%，這個欄位就會顯示0元</summary>
        public decimal CouponAmount { get; set; }

        /// <summary>優惠價 : (點數或方案原價-折扣額)*折扣率</summary>
        public decimal FinalAmount { get; set; }

        [MaxLength(5)]
        public string Currency { get; set; } = "NT$";

        [MaxLength(100)]
        public string Description { get; set; } = "";

        /// <summary>
        /// These ids default to empty strings, so an order without a plan, package or coupon stores
        /// "" rather than NULL.
        /// </summary>
        public string PlanId { get; set; } = "";
        public string PointPackageId { get; set; } = "";
        public string CouponCode { get; set; } = "";

        // 或是其它金流
        public string PaymentProvider { get; set; } = "NewebPay";

        // NewebPayTradeNo  : 金流系統交易序號
        public string? NewebPayTradeNo { get; set; }
        // MerchantOrderNo  : 特店訂單編號
        public string? MerchantOrderNo { get; set; }
        // NewebPayPaymentType : "CREDIT"(信用卡), "WEBATM", "VACC"(ATM轉帳), "CVS"(超商)
        public string? NewebPayPaymentType { get; set; }
        //NewebPayRawResult : 原始回呼 JSON（debug 用）
        public string? NewebPayRawResult { get; set; }
        // PaidAt 付款時間
        public DateTimeOffset? PaidAt { get; set; }

        // ATM / 超商代碼繳費"有效期限"
        public DateTimeOffset? ExpiredAt { get; set; }
        public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.UtcNow;
        public DateTimeOffset UpdatedAt { get; set; } = DateTimeOffset.UtcNow;
    }
}
