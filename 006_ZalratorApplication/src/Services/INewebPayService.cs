/*
 * Builds NewebPay MPG payment forms for orders and turns notify callbacks into validated payment
 * results.
 */
using Zalrator.Domain.Entities;
using Zalrator.Domain.Payments;
using Zalrator.Contracts.Shared;

namespace Zalrator.Application.Services;

public interface INewebPayService
{
    Task<NewebPayMpgForm> CreateMpgFormAsync( PaymentOrder order, CancellationToken ct = default );
    NewebPayPaymentResult ParseAndValidateCallback( NewebPayNotifyRequest req );
}
