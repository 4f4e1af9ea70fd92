namespace Zalrator.Application.Services;

/// <summary>
/// Converts an amount between currencies with rates into one base currency (AiPricingOptions.Currency):
/// the base itself has rate 1, any other currency needs an entry in fxRates.
/// </summary>
public static class CurrencyConverter
{
	public static decimal Convert(decimal amount, string from, string to, IReadOnlyDictionary<string, decimal> fxRates)
	{
		if (string.Equals(from, to, StringComparison.OrdinalIgnoreCase))
			return amount;

		return amount * RateToBase(from, to, fxRates) / RateToBase(to, from, fxRates);
	}

	// A currency without a rate is taken as the base when the other side has one.
	private static decimal RateToBase(string currency, string other, IReadOnlyDictionary<string, decimal> fxRates)
	{
		if (fxRates.TryGetValue(currency, out var rate))
			return rate;
		if (fxRates.ContainsKey(other))
			return 1m;
		throw new InvalidOperationException($"No exchange rate between {currency} and {other}.");
	}
}
