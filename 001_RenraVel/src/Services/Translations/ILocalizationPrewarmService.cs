/*
 * Declares prewarming for a PrewarmScope, which is nested in LocalizationPrewarmService, returning
 * an int.
 */
using static RenraVel.Services.Translations.LocalizationPrewarmService;

namespace RenraVel.Services.Translations;

public interface ILocalizationPrewarmService
{
    Task<int> PrewarmAsync(PrewarmScope scope, CancellationToken ct = default);
}
