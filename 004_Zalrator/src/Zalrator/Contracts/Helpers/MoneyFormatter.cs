/*
 * Formats amounts as a currency prefix plus a zh-TW grouped number, with whole numbers for Taiwan
 * dollars and two decimals otherwise.
 */
using System.Globalization;

namespace Zalrator.Contracts.Helpers;

public static class MoneyFormatter
{
    private static readonly CultureInfo TwCulture = new("zh-TW");

    public static string Format(decimal amount, string currency = "USD")
    {
        string symbol = currency switch
        {
            "TWD" => "NT$",
            "NTD" => "NT$",
            "USD" => "US$",
            _ => currency
        };

        // symbol 前綴模式
        string code = symbol;
        // Example: 1234.56 gives "US$ 1,234.56" with "USD", "NT$ 1,235" with "TWD" and "EUR
        // 1,234.56" with "EUR".
        int decimals = (code == "NT$") ? 0 : 2; // USD 顯示 2 位小數

        string numberPart = amount.ToString($"N{decimals}", TwCulture);
        return $"{code} {numberPart}";
    }

    public static string? FormatNullable(
        decimal? amount,
        string currency = "USD",
        int decimals = 0,
        bool withSymbol = true)
        => amount is null ? null : Format(amount.Value, currency);
}
