/*
 * Positional record holding seven values for one credit transaction, and only the cost may be
 * null.
 */
namespace Zalrator.Contracts.Shared;

public record CreditTxnView(
    DateTimeOffset At,
    decimal        Delta,
    decimal        Balance,
    string         Source,
    string         Note,
    string         ReferenceUid,
    decimal?       CostTwd);
