
/*
 * Immutable positional records carry a user's subscription, payment-order and credit data.
 * MyProfileSubscriptionHistoryDto pairs the subscription and payment lists, and records compare by
 * value.
 */
namespace Zalrator.Contracts.Shared;

public record SubscriptionHistoryDto(
    string Uid,
    string PlanCode,
    string PlanId,
    DateTimeOffset StartedAt,
    DateTimeOffset? EndedAt,
    SubscriptionStatus Status,
    bool IsAutoRenew,
    string PaymentProvider,
    string? PaymentTransactionId);

public record PaymentOrderHistoryDto(
    string OrderNo,
    string PlanId,
    decimal FinalAmount,
    string Currency,
    PaymentMethod Method,
    PaymentStatus Status,
    DateTimeOffset CreatedAt,
    DateTimeOffset? PaidAt);

/// <summary>
/// Record equality compares these list references, not their contents, so two equal-looking
/// histories built from separate lists are unequal.
/// </summary>
public record MyProfileSubscriptionHistoryDto(
    IReadOnlyList<SubscriptionHistoryDto> Subscriptions,
    IReadOnlyList<PaymentOrderHistoryDto> Payments);

/// <summary>
/// Nothing here ties the totals to the two lists, so whoever builds it must keep them consistent.
/// </summary>
public record CreditTransactionsInfoDto(
    decimal Balance,
    decimal TotalCredits,
    decimal TotalCreditsExclueUsed,
    decimal TotalUsedCredits,
    decimal TotalCost,
    decimal TotalAuUsed,
    IReadOnlyList<CreditTransactionDto> Transactions,
    IReadOnlyList<CreditTransactionGroupDto> GroupTransactions);
