/*
 * Remote counterpart of the local language repository: the same four queries localized by
 * displayLang, plus cancellation tokens. Only GetAppLanguageAsync returns a single nullable item.
 */
using Zalrator.Application.Models;
using Zalrator.Contracts.Shared;

namespace RenraVel.Services.Remote
{
    public interface ILanguageApiClient
    {
        Task<LanguageItem?> GetAppLanguageAsync(string displayLang, CancellationToken ct = default);
        Task<List<LanguageItem>> GetAppLanguagesAsync(string displayLang, CancellationToken ct = default);
        Task<List<LanguageItem>> GetTargetLanguagesAsync(string displayLang, CancellationToken ct = default);
        Task<List<LanguageItem>> GetNativeLanguagesAsync(string displayLang, CancellationToken ct = default);
    }
}
