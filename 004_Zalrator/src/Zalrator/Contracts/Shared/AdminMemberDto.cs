/*
 * Immutable records describing members: list rows carry flat plan and money totals, while the
 * detail record nests a subscription record and a credit-transactions record in place of those
 * fields.
 */
namespace Zalrator.Contracts.Shared;

public record MemberListItemDto(
    string UserId,
    string Email,
    string DisplayName,
    bool EmailConfirmed,
    DateTimeOffset CreatedAt,
    string[] Roles,
    string PlanCode,
    DateTimeOffset? PlanEndsAt,
    decimal Balance,
    decimal TotalCredits,
    decimal TotalAuUsed,
    decimal TotalCost);

public record MemberDetailDto(
    string UserId,
    string Email,
    string DisplayName,
    bool EmailConfirmed,
    string[] Roles,
    DateTimeOffset CreatedAt,
    SubscriptionInfoDto Subscription,
    CreditTransactionsInfoDto Credits);

/// <summary>
/// Start, end, provider and external id are all nullable, so a plan can be represented with no
/// dates or payment link.
/// </summary>
public record SubscriptionInfoDto(
    string PlanCode,
    DateTimeOffset? StartedAt,
    DateTimeOffset? EndsAt,
    bool AutoRenew,
    string? PaymentProvider,
    string? ExternalSubId);
