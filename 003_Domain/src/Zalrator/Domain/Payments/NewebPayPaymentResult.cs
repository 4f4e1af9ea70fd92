/*
 * Holds the immutable outcome of a NewebPay payment: a success flag, a message, the order and
 * trade numbers, and an integer amount.
 */
namespace Zalrator.Domain.Payments;
public class NewebPayPaymentResult
{
    public bool IsSuccess { get; init; }
    public string Message { get; init; } = "";
    public string MerchantOrderNo { get; init; } = "";
    public string TradeNo { get; init; } = "";
    public int Amt { get; init; }
}
