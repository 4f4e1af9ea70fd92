/*
 * Shapes for credit history reporting: one transaction with its delta and the balance after it,
 * and a per-period summary with totals and a count. Cost and AuUsed are nullable and settable,
 * unlike the init-only fields around them.
 */
namespace Zalrator.Contracts.Shared;

public record CreditTransactionDto
{
    public string TxnUid { get; init; } = "";

    public string ReferenceUid { get; init; } = "";

    public string Source { get; init; } = "";

    public decimal Delta { get; init; }

    public decimal? Cost { get; set; }

    public decimal? AuUsed { get; set; }

    public decimal BalanceAfter { get; init; }

    public string Reason { get; init; } = "";

    public string Note { get; init; } = "";

    public DateTimeOffset CreatedAt { get; init; }
}

public class CreditTransactionGroupDto
{
    public string Period { get; set; } = string.Empty;

    public DateTime Start { get; set; }

    public DateTime End { get; set; }

    public decimal SumCredits { get; set; }

    public decimal? SumCost { get; set; }

    public decimal? SumAuUsed { get; set; }

    public int Count { get; set; }
}
