/*
 * Declares payment order storage. Orders are created from a user, plan or point package, method
 * and coupon code, then marked paid or failed, and coupons are marked consumed. Lookups go by
 * merchant order number, order number or user.
 */
using Zalrator.Domain.Entities;

namespace Zalrator.Domain.Interfaces;

public interface IPaymentRepository
{
    Task<PaymentOrder> CreateOrderAsync(string userId, string planId, string pointPackageId, PaymentMethod method, string CouponCode , CancellationToken ct = default);    
    Task MarkOrderPaidAsync(string merchantOrderNo, string tradeNo, int paidAmount, CancellationToken ct = default);
    /// <summary>
    /// Keyed by orderNo, unlike the paid and failed markers, which take merchantOrderNo; the token
    /// is required.
    /// </summary>
    Task MarkCouponConsumedAsync(string orderNo, DateTime now, CancellationToken ct);
    Task MarkAsFailedAsync(string merchantOrderNo, string message, CancellationToken ct = default);
    Task<PaymentOrder?> GetByMerchantOrderNoAsync(string merchantOrderNo, CancellationToken ct = default);
    Task<List<PaymentOrder>> GetByUserAsync(string userId, CancellationToken ct);
    Task<PaymentOrder?> GetByOrderNoAsync(string orderNo, CancellationToken ct = default);
}
