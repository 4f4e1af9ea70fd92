namespace Zalrator.Contracts.Shared;

/// <summary>
/// 建立藍新支付訂單的請求
/// </summary>
public class CreatePaymentRequestDto
{
    /// <summary>
    /// 訂閱方案 ID (若為儲點則為 null)
    /// </summary>
    public string? PlanId { get; set; }

    /// <summary>
    /// 儲點方案 ID (若為訂閱則為 null)
    /// </summary>
    public string? PointPackageId { get; set; }

    /// <summary>
    /// Exactly one of PlanId and PointPackageId is expected to be set, per the comments above.
    /// </summary>
    public PaymentMethod Method { get; set; }
    public string? CouponCode { get; set; }
}

/// <summary>
/// 建立支付訂單的回應
/// </summary>
public class CreatePaymentResponseDto
{
    /// <summary>
    /// Amount fields are decimal to keep currency values exact.
    /// </summary>
    public string MerchantOrderNo { get; set; } = "";
    public string Message { get; set; } = "";

    // 金額
    public decimal PlanAmount { get; set; }     // 原始方案金額
    public decimal PackageAmount { get; set; }  // 加購方案金額
    public decimal CouponAmount { get; set; }   // 折扣金額
    public decimal FinalAmount { get; set; }    // 最終支付金額

    public int BonusPoints { get; set; }    // 儲點方案贈送的點數
    public int CouponBonusPoints { get; set; } // 折扣碼贈送的額外點數

    public string Currency { get; set; } = "USD"; // 幣別

    /// <summary>
    /// When this is true, the gateway fields below are left empty and no redirect is made.
    /// </summary>
    public bool IsZeroAmount { get; set; }  // 是否為 0 元交易 (直接開通)

    // 藍新處理 (若 FinalAmount == 0，則以下欄位為空)
    public string? GatewayUrl { get; set; }
    public string? MerchantID { get; set; }
    /// <summary>
    /// TradeInfo and TradeSha are sent to the gateway together and must stay paired.
    /// </summary>
    public string? TradeInfo { get; set; }
    public string? TradeSha { get; set; }
    public string? Version { get; set; }
}

public record OrderPlanInfo(string PlanId, decimal TotalPrice, string Currency);
