/*
 * Read-only local source of language lists, each query localized by displayLang: the app language,
 * the app language choices, target languages and native languages.
 */
using Zalrator.Application.Models;

namespace RenraVel.Services.LocalRepositories
{
    public interface ILanguageRepository
    {
        Task<LanguageItem?> GetAppLanguageAsync(string displayLang);
        Task<List<LanguageItem>> GetAppLanguagesAsync(string displayLang);
        Task<List<LanguageItem>> GetTargetLanguagesAsync(string displayLang);
        Task<List<LanguageItem>> GetNativeLanguagesAsync(string displayLang);
    }
}
