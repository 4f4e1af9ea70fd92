namespace Zalrator.Domain.Options;

public class AiPricingOptions
{
    // DW 基礎價：藍/金/鑽
    public Dictionary<string, decimal> DWBase { get; set; }
        = new(StringComparer.OrdinalIgnoreCase);
    // feature → tier → multiplier（你寫 discounts 但就是乘法折扣）
    public Dictionary<string, Dictionary<string, decimal>> DWDiscounts { get; set; }
        = new();
    // 幣別與匯率（之後擴充用）
    public CurrencySection Currency { get; set; } = new();
    public Dictionary<string, CogsEntry> COGS { get; set; } = new();
    public class CogsEntry
    {
        public decimal CogsPerAu { get; set; }                    // 每 1k token / 每 1 秒 的成本
        public string UnitKind { get; set; } = "token";           // "token" or "second"
        /// <summary>
        /// The unit count that CogsPerAu covers, for example 1000 tokens per priced unit.
        /// </summary>
        public int AuSize { get; set; } = 1000;                   // 1 = per token, 1000 = per 1k tokens
        public string Currency { get; set; } = "TWD";             // 你現在用 TWD
    }
    public class CurrencySection
    {
        public string Base { get; set; } = "TWD";
        /// <summary>
        /// Rates into the Base currency; it is empty by default.
        /// </summary>
        public Dictionary<string, decimal> FxRates { get; set; } = new();
    }
}
