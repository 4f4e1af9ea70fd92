using Zalrator.Domain;

namespace Zalrator.Domain.ValueObjects;

/// <summary>
/// One purchasable plan row; SaveAmount is null when the plan offers no saving.
/// </summary>
public record PlanOption(
    string PlanId,        // 如 Free, Uno, Duo...
    string TierId,        // "Uno" / "Duo" / "Trio" / "Quatro"
    string TierName,      // 顯示用
    PaymentTargetType TargetType,
    string TargetCode,     // 例如 "Uno" 或 "0-Day"
    int Months,
    int Credits,
    decimal MonthlyPrice,
    decimal TotalPrice,
    decimal? SaveAmount,   // NULL 或 >=0
    string Currency,
    string? Highlight
);
