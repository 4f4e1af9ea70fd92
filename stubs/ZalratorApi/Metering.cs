// Part of the server stand-in: the metering of the AI, translation and TTS calls it serves. 006's
// AiUsageBuilder prices each call with UsagePricer (settings "AiPricing" in zalratorapi.json) and the
// plan that PlanResolver finds; 002's AiUsageRepository stores the usage row, and the credits it
// costs leave the user's balance (user_credit) with a credit_transaction that points at the row.
using Microsoft.EntityFrameworkCore;
using Zalrator.Application.Extensions;
using Zalrator.Application.Services;
using Zalrator.Data;
using Zalrator.Data.Helpers;
using Zalrator.Data.Remote;
using Zalrator.Domain.Diagnostics;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using Zalrator.Domain.Options;
using Zalrator.Domain.ValueObjects;

namespace ZalratorApi;

/// <summary>The plan a call is priced under: the user's active subscription, else the free plan.</summary>
public sealed class PlanResolver(RemoteDbContext db) : IPlanResolver
{
    public const string Free = "FREE";

    public async Task<string> GetPlanCode(string userId)
    {
        var now = DateTimeOffset.UtcNow;
        var plan = await db.UserSubscriptions
            .Where(x => x.UserId == userId && x.Status == SubscriptionStatus.Active && (x.EndedAt == null || x.EndedAt > now))
            .Select(x => x.PlanCode)
            .FirstOrDefaultAsync();
        return string.IsNullOrEmpty(plan) ? Free : plan;
    }
}

public sealed class Metering(RemoteDbContext db, UsagePricer pricer, AiUsageBuilder builder, AiUsageRepository usage)
{
    public static void AddMetering(IServiceCollection services, IConfiguration cfg)
    {
        var pricing = cfg.GetSection("AiPricing").Get<AiPricingOptions>() ?? new AiPricingOptions();
        services.AddSingleton(pricing);
        services.AddSingleton(new UsagePricer(pricing));
        services.AddSingleton<ICorrelationContext, CorrelationContext>();
        services.AddScoped<IPlanResolver, PlanResolver>();
        services.AddScoped<AiUsageBuilder>();
        services.AddScoped<AiUsageRepository>();
        services.AddScoped<Metering>();
    }

    /// <summary>
    /// Why a call is not served, or null. Like the app's own check before a call (a negative balance
    /// raises CreditNotEnoughException, zero passes), an overdrawn balance is refused; a call served on
    /// a small balance may take it below zero.
    /// </summary>
    public async Task<IResult> RefusalAsync(string userId, UsageFeature feature, string provider, string model)
    {
        if (ModelKey(feature, provider, model) == null)
            return ApiHost.Error($"No price for {feature.ToKey()}.{provider}.{model}.");
        var credit = await db.UserCredits.FirstOrDefaultAsync(x => x.UserId == userId);
        return (credit?.CurrentCredits ?? 0) < 0
            ? Results.Json(new { error = "沒有點數可以使用, 請進行點數加值或訂閱", code = ServiceCodes.InsufficientCredits },
                statusCode: StatusCodes.Status402PaymentRequired)
            : null;
    }

    /// <summary>The usage row of a call, priced but not stored.</summary>
    public Task<AiUsageLog> PriceAsync(string userId, UsageFeature feature, string provider, string model, UsageMeasure measure,
        string lessonUid = null, long? elapsedMs = null, string metaJson = null)
        => builder.Build(userId, feature, provider, ModelKey(feature, provider, model), measure, lessonUid, elapsedMs, metaJson);

    /// <summary>Stores the usage row of a served call and takes its credits from the balance.</summary>
    public async Task<AiUsageLog> ChargeAsync(string userId, UsageFeature feature, string provider, string model, UsageMeasure measure,
        string lessonUid = null, long? elapsedMs = null, string metaJson = null)
    {
        var log = await PriceAsync(userId, feature, provider, model, measure, lessonUid, elapsedMs, metaJson);
        await using var tx = await db.Database.BeginTransactionAsync();
        await usage.AddAsync(log);
        var credit = await db.UserCredits.FirstOrDefaultAsync(x => x.UserId == userId);
        if (credit == null)
            db.UserCredits.Add(credit = new UserCredit { UserId = userId });
        credit.CurrentCredits -= log.CreditsDeducted;
        credit.UpdatedAt = DateTimeOffset.UtcNow;
        db.CreditTransactions.Add(new CreditTransaction
        {
            TxnUid = Guid.NewGuid().ToString(),
            UserId = userId,
            Reason = feature.ToKey(),
            Note = log.PriceRef,
            ReferenceUid = log.Uid,
            Delta = -log.CreditsDeducted,
            BalanceAfter = credit.CurrentCredits,
            Source = CreditSource.Usage,
        });
        await db.SaveChangesAsync();
        await tx.CommitAsync();
        return log;
    }

    /// <summary>
    /// The model as priced: the model's own entry in the settings' COGS, else the provider's
    /// (an empty model); null when neither is priced.
    /// </summary>
    private string ModelKey(UsageFeature feature, string provider, string model)
    {
        if (pricer.TryGetCogs(pricer.ResolvePriceRef(feature.ToKey(), provider, model ?? "")) != null)
            return model ?? "";
        return pricer.TryGetCogs(pricer.ResolvePriceRef(feature.ToKey(), provider, "")) != null ? "" : null;
    }
}
