/*
 * Sets the configuration shape for subscription pricing. There is one currency for all tiers, and
 * each tier has a base monthly price and a list of plans. Each plan sets a term in months, a
 * credit count, a monthly list price, an optional total price and the payment target type and
 * code.
 */
using Zalrator.Domain.Interfaces;
using System.Collections.Generic;

namespace Zalrator.Domain.Options;
public class SubscriptionPricingOptions
{
    public string Currency { get; set; } = "TWD";
    public List<SubscriptionTierOptions> Tiers { get; set; } = new();
}

public class SubscriptionTierOptions
{
    /// <summary>
    /// TierId, DisplayName, PlanId and TargetCode default to empty strings, so a missing config
    /// entry reads as "" and not null.
    /// </summary>
    public string TierId { get; set; } = "";
    public string DisplayName { get; set; } = "";
    public decimal BaseMonthlyPrice { get; set; }
    public List<SubscriptionPlanOptions> Plans { get; set; } = new();
}

public class SubscriptionPlanOptions
{
    public string PlanId { get; set; } = "";
    public string DisplayName { get; set; } = "";
    public int Months { get; set; }
    public int Credits { get; set; }              // 發給前端 / 帳可以用
    public decimal MonthlyPrice { get; set; }     // 牌價 (月)
    public decimal? TotalPrice { get; set; }      // NewebPay Amt (若 null 則 Monthly*Months)
    public string? Highlight { get; set; }        // Best Value / Recommended
    public PaymentTargetType TargetType { get; set; } = PaymentTargetType.Subscription;
    public string TargetCode { get; set; } = "";  // gold / platinum / diamond
}
