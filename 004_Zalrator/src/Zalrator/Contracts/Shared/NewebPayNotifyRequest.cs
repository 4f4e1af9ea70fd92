/*
 * Holds the five string fields of a NewebPay payment notification, each defaulting to empty so
 * none starts out null.
 */
namespace Zalrator.Contracts.Shared;

public sealed class NewebPayNotifyRequest
{
    public string Status { get; set; } = string.Empty;

    public string MerchantID { get; set; } = string.Empty;

    public string TradeInfo { get; set; } = string.Empty;

    public string TradeSha { get; set; } = string.Empty;

    public string Version { get; set; } = string.Empty;
}
