/*
 * Turns one AI call's measured usage into a priced usage log record. Build gets the user's plan
 * from the plan resolver, then works through UsagePricer in a fixed chain. It resolves a price
 * reference and looks up its cost entry. It converts raw usage into AU, applies the base and
 * plan-discount weights to get credits, and computes provider cost according to the entry's unit
 * kind. The returned record keeps every intermediate value alongside the ambient correlation id.
 */
using Zalrator.Application.Extensions;
using Zalrator.Application.Helpers;
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Diagnostics;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using Zalrator.Domain.Options;
using Zalrator.Domain.ValueObjects;
using Microsoft.Extensions.Options;

namespace Zalrator.Application.Services;

public sealed class AiUsageBuilder
{
    private readonly UsagePricer _pricer;
    private readonly IPlanResolver _planResolver;
    private readonly ICorrelationContext _corr;

    public AiUsageBuilder(
        UsagePricer pricer,
        IPlanResolver planResolver,
        ICorrelationContext corr)
    {
        _pricer = pricer;
        _planResolver = planResolver;
        _corr = corr;
    }

    public async Task<AiUsageLog> Build(
        string userId,
        UsageFeature feature,
        string providerKey,
        string modelKey,
        UsageMeasure usage,
        string? lessonUid = null,
        long? elapsedMs = null,
        string? metaJson = null)
    {
        // ==========================================================
        // Pricing 解析層（內部）
        // ----------------------------------------------------------
        // 職責（Do）：
        //   - Resolve planCode
        //   - Resolve priceRef（三層 fallback）
        //   - Resolve unitKind、auSize
        //   - Resolve dwBase、dwDiscount
        //   - Normalize TtsChars
        //   - Compute AU
        //   - Compute dwApplied、credits
        //   - Compute cost
        //
        // 非職責（Donʼt）：
        //   - 不讀 metadata
        //   - 不猜 modality
        //   - 不記錄 runId
        //   - 不記錄 elapsedMs
        //   - 不組裝 AiUsageLog
        //
        // ⚠️ 本區塊為系統計費核心
        // ----------------------------------------------------------
        // - 未來在 Pricing 層加入任何新概念前
        //   請先回答：
        //      「它影響的是 Resolve？還是 Compute？」
        // - 不可讓 Pricing 吞入 Pipeline Measurement 概念
        // - 不可讓 AiUsageBuilder 直接修改 Resolve 語意
        //
        // 若要擴充計費模型（行動制 / 導讀加成等），
        // 請優先於 ResolvePriceRef 或 Compute 階段擴充，
        // 而非直接修改 Build()。
        // ==========================================================

        var featureKey = feature.ToKey();
        // The plan code feeds only the discount lookup below; the base weight depends on the
        // feature alone.
        var planCode = await _planResolver.GetPlanCode(userId);

        var priceRef = _pricer.ResolvePriceRef(featureKey, providerKey, modelKey);

        // The entry may be null here (note the null-conditional on UnitKind), but from the AU step
        // onward it is dereferenced, so every resolved priceRef needs a cost entry.
        var cogs = _pricer.TryGetCogs(priceRef);

        // TTS 模式
        int domainUsage = usage.ResolveUsage(cogs?.UnitKind);

        // LLM Token 
        var totalTokens = usage.TotalTokens;

        // The domain usage, characters or tokens as chosen by the unit kind, is turned into AU
        // using the entry's AuSize.
        var auUsed = _pricer.ComputeAuUsed(domainUsage, cogs!.AuSize);

        var dwBase = _pricer.ResolveDwBase(featureKey);
        var dwDiscount = _pricer.ResolveDwDiscount(planCode, featureKey, providerKey, modelKey);
        var dwApplied = _pricer.ComputeDwApplied(dwBase, dwDiscount);

        // Credits are AU times the applied weight, rounded to 6 decimals with halves away from
        // zero: 2.5 AU at weight 1.2 gives 3, and a raw 0.0000015 becomes 0.000002.
        var credits = Math.Round(auUsed * dwApplied, 6, MidpointRounding.AwayFromZero);

        decimal cogsPerAu;
        decimal cost;
        string resolvedCurrency;

        // Token-priced entries are costed from separate input and output token counts, and that
        // call also reports the per-AU price it used; other unit kinds multiply AU by one per-AU
        // price.
        if (cogs.UnitKind == "token")
        {
            cost = _pricer.ComputeLlmCost(featureKey, providerKey, modelKey, usage.InputTokens, usage.OutputTokens, cogs.AuSize, out cogsPerAu, out resolvedCurrency);
        }
        else
        {
            cogsPerAu = _pricer.ResolveCogsPerAu(priceRef, out resolvedCurrency);

            cost = _pricer.ComputeCost(auUsed, cogsPerAu, resolvedCurrency);
        }


        // Without an ambient correlation id a fresh GUID is made, so that record shares its
        // correlation id with no other.
        var correlationId =
            _corr.CorrelationId
            ?? Guid.NewGuid().ToString();

        // CharCount is kept only for Tts and Translator and is 0 otherwise; token counts are
        // copied as measured whatever the unit kind.
        return new AiUsageLog
        {
            UserId = userId,
            LessonUid = lessonUid,

            Feature = feature.ToString(),
            Provider = providerKey,
            Model = modelKey,

            PlanCode = planCode,
            CorrelationId = correlationId,

            CharCount = (feature == UsageFeature.Tts || feature == UsageFeature.Translator) ? usage.CharCount : 0,
            InputTokens = usage.InputTokens,
            OutputTokens = usage.OutputTokens,
            TotalTokens = totalTokens,

            UnitKind = cogs.UnitKind,
            AuSize = cogs.AuSize,
            AuUsed = auUsed,

            DwBase = dwBase,
            DwDiscount = dwDiscount,
            DwApplied = dwApplied,
            CreditsDeducted = credits,

            Currency = ResolveLogCurrency(),
            CogsPerAu = RoundCost(cogsPerAu),
            Cost = RoundCost(cost),

            PriceRef = priceRef,
            ElapsedMs = elapsedMs,
            MetaJson = metaJson
        };
    }

    /// <summary>
    /// Both branches yield TWD, the same value as Currency.
    /// </summary>
    private string ResolveLogCurrency()
    {
        return _pricer == null ? "TWD" : Currency;
    }

    internal static string Currency => "TWD";

    // AiUsageLog： Cost/CogsPerAu 都是 6 位小數
    internal static decimal RoundCost(decimal v)
        => Math.Round(v, 6, MidpointRounding.AwayFromZero);
}
