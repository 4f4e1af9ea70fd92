/*
 * Turns usage counts into cost figures using the pricing settings in AiPricingOptions. It looks up
 * COGS entries by price-reference key, DW base values and plan discounts, turns raw counts into
 * AUs, and converts COGS into the base currency through the configured FX rates. ComputeLlmCost
 * chains these steps: it converts token counts to AUs per direction and tries ".in"/".out" COGS
 * keys. When neither key is priced, it falls back to the single key built by ResolvePriceRef.
 * Computed amounts are rounded to six decimals, midpoint away from zero.
 */
using Zalrator.Domain.Helpers;
using Zalrator.Domain.Options;
using System.Runtime.CompilerServices;
using static Zalrator.Domain.Options.AiPricingOptions;

namespace Zalrator.Application.Services;

public class UsagePricer
{
	private readonly AiPricingOptions _options;

	public UsagePricer(AiPricingOptions options) => _options = options;

	public string BaseCurrency => _options.Currency.Base;

	public CogsEntry? TryGetCogs(string priceRef)
		=> _options.COGS.TryGetValue(priceRef, out var c) ? c : null;

	public decimal ResolveDwBase(string feature)
		=> _options.DWBase.TryGetValue(feature, out var b) ? b : 5.0m;

	public decimal ResolveDwDiscount(string? planCode, string feature, string provider, string modelKey)
	{
		if (string.IsNullOrEmpty(planCode))
			return 1m;

		if (!_options.DWDiscounts.TryGetValue(planCode, out var planDwMap))
			return 1.0m;

		// A plan without a "*" entry gets no discount at all, even if it has more specific keys.
		if (!planDwMap.TryGetValue("*", out var planDw))
			return 1.0m;

		// The most specific override multiplies the plan-wide value: with "*" = 0.8 and "tts.x" =
		// 0.5, feature "tts" on provider "x" yields 0.4.
		if (planDwMap.TryGetValue($"{feature}.{provider}.{modelKey}", out var exactModelDw))
			return planDw * exactModelDw;

		if (planDwMap.TryGetValue($"{feature}.{provider}", out var exactProviderDw))
			return planDw * exactProviderDw;

		return planDw;
	}

	public decimal ComputeAuUsed(int usageCount, int auSize)
	{
		if (auSize <= 0) return 0m;
		// For example, 1500 uses with auSize 1000 gives 1.5 AU; an auSize of zero or less gives 0.
		return Math.Round((decimal)usageCount / auSize, 6, MidpointRounding.AwayFromZero);
	}

	public string ResolvePriceRef(
		string feature,
		string providerKey,
		string modelKey)
	{
		feature = feature.ToLower();
		providerKey = providerKey.ToLower();
		modelKey = modelKey.ToLower();
		if (string.IsNullOrWhiteSpace(modelKey))
			return $"{feature}.{providerKey}";

		// LLM features and the "openai" provider price on their input key: ("Llm", "OpenAI", "X")
		// becomes "llm.openai.x.in".
		if (feature.ToLower() == UsageFeature.Llm.ToString().ToLower() || providerKey.ToLower() == "openai")
			return $"{feature}.{providerKey}.{modelKey}.in";

		return $"{feature}.{providerKey}.{modelKey}";
	}

	public decimal ResolveCogsPerAu(string priceRef, out string currency)
	{
		// The key is lowercased before lookup.
		if (_options.COGS.TryGetValue(priceRef.ToLower(), out var cogsEntry))
		{
			currency = cogsEntry.Currency;
			return cogsEntry.CogsPerAu;
		}

		// A missing entry yields 0 in the base currency, which ComputeLlmCost treats as an
		// untracked price.
		currency = _options.Currency.Base;
		return 0m;
	}

	public decimal ComputeDwApplied(
		decimal dwBase,
		decimal dwDiscount)
	{
		var dwApplied = dwBase * dwDiscount;

		// For example, a base of 5 with a discount of 0.4 applies 2.
		return Math.Round(dwApplied, 6, MidpointRounding.AwayFromZero);
	}

	public decimal ComputeCost(
	decimal auUsed,
	decimal cogsPerAu,
	string fromCurrency)
	{
		var baseCurrency = _options.Currency.Base;
		var fxRates = _options.Currency.FxRates;
		// COGS is converted into the base currency before it is multiplied by the AUs.
		var convertedCogsPerAu = CurrencyConverter.Convert(cogsPerAu, fromCurrency, baseCurrency, fxRates);

		return Math.Round(auUsed * convertedCogsPerAu, 6, MidpointRounding.AwayFromZero);
	}

	public decimal ComputeLlmCost(
		string feature,
		string provider,
		string modelKey,
		int inputTokens,
		int outputTokens,
		int auSize,
		out decimal effectiveCogsPerAu,
		out string baseCurrency)
	{
		baseCurrency = _options.Currency.Base;
		if (auSize <= 0 || (inputTokens + outputTokens) <= 0)
		{
			effectiveCogsPerAu = 0;
			return 0m;
		}

		// Each direction is converted and rounded separately: 1500 input and 500 output tokens
		// with auSize 1000 give 1.5 + 0.5 = 2.0 AU.
		var inputAuUsed = ComputeAuUsed(inputTokens, auSize);
		var outputAuUsed = ComputeAuUsed(outputTokens, auSize);
		var totalAuUsed = inputAuUsed + outputAuUsed;

		// COGS per AU for each direction (0 = unit not tracked).
		var cogsInKey = $"{feature}.{provider}.{modelKey}.in";
		var cogsOutKey = $"{feature}.{provider}.{modelKey}.out";
		var cogsInPerAu = ResolveCogsPerAu(cogsInKey, out var cogsInCurrency);
		var cogsOutPerAu = ResolveCogsPerAu(cogsOutKey, out var cogsOutCurrency);

		// The fallback runs only when both directions are unpriced; if just one is priced, the
		// other direction adds 0.
		if (cogsInPerAu == 0m && cogsOutPerAu == 0m)
		{
			// Fallback: single price_ref without direction suffix.
			var priceRef = ResolvePriceRef(feature, provider, modelKey);
			var fallbackPerAu = ResolveCogsPerAu(priceRef, out var fallbackCurrency);
			var cost = ComputeCost(totalAuUsed, fallbackPerAu, fallbackCurrency);
			// Derive an effective blended COGS/AU for UsageLog (inputAuUsed + outputAuUsed).
			effectiveCogsPerAu = totalAuUsed > 0 ? cost / totalAuUsed : 0m;
			baseCurrency = _options.Currency.Base;
			return cost;
		}

		// For example, 1.5 AU at 0.002 plus 0.5 AU at 0.006 (base currency) gives 0.003 + 0.003 =
		// 0.006. The effective rate is 0.006 / 2.0 = 0.003, and it is left unrounded.
		var inputCost = ComputeCost(inputAuUsed, cogsInPerAu, cogsInCurrency);
		var outputCost = ComputeCost(outputAuUsed, cogsOutPerAu, cogsOutCurrency);
		var combinedCost = inputCost + outputCost;
		effectiveCogsPerAu = totalAuUsed > 0 ? combinedCost / totalAuUsed : 0m;

		return Math.Round((inputCost + outputCost), 6, MidpointRounding.AwayFromZero);
	}
}
