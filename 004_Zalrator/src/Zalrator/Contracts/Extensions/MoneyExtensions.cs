/*
 * Adds ToMoney to decimal and decimal?, defaulting to TWD and delegating to MoneyFormatter; a null
 * amount yields null.
 */
using Zalrator.Contracts.Helpers;

namespace Zalrator.Contracts.Extensions;

public static class MoneyExtensions
{
    public static string ToMoney(this decimal amount, string currency = "TWD") => MoneyFormatter.Format(amount, currency);

    public static string? ToMoney(this decimal? amount, string currency = "TWD") => MoneyFormatter.FormatNullable(amount, currency, 0, true); // 台幣顯示整數
}
