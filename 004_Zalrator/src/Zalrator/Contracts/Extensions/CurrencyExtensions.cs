/*
 * Maps Currency values to a display symbol and ISO code; any value other than NTD or USD falls
 * back to "$" and "USD".
 */
namespace Zalrator.Contracts.Extensions;

public static class CurrencyExtensions
{
    public static string GetSymbol(this Currency c) => c switch
    {
        Currency.NTD => "NT$",
        Currency.USD => "US$",
        _ => "$"
    };

    public static string GetCode(this Currency c) => c switch
    {
        Currency.NTD => "TWD",
        Currency.USD => "USD",
        _ => "USD"
    };
}
