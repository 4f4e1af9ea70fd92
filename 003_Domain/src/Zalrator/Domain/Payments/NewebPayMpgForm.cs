/*
 * Carries the fields posted to a NewebPay MPG gateway: the gateway URL, MerchantID, TradeInfo,
 * TradeSha and Version.
 */
namespace Zalrator.Domain.Payments;
public class NewebPayMpgForm
{
    public string GatewayUrl { get; set; } = null!;
    public string MerchantID { get; set; } = null!;
    public string TradeInfo { get; set; } = null!;
    public string TradeSha { get; set; } = null!;
    public string Version { get; set; } = null!;
}
