/*
 * Passes each language query straight to the language repository and returns its result unchanged.
 * displayLang is handed through as given, and the service holds no state besides the repository it
 * receives in its constructor.
 */
using RenraVel.Services.LocalRepositories;
using Zalrator.Application.Models;

namespace RenraVel.Services;

public class LanguageService
{
    private readonly ILanguageRepository _repo;

    public LanguageService(ILanguageRepository repo)
    {
        _repo = repo;
    }

    public async Task<LanguageItem> GetAppLanguageAsync(string displayLang) => await _repo.GetAppLanguageAsync(displayLang);
    public async Task<List<LanguageItem>> GetAppLanguagesAsync(string displayLang) => await _repo.GetAppLanguagesAsync(displayLang);
    public async Task<List<LanguageItem>> GetTargetLanguagesAsync(string displayLang) => await _repo.GetTargetLanguagesAsync(displayLang);
    public async Task<List<LanguageItem>> GetNativeLanguagesAsync(string displayLang) => await _repo.GetNativeLanguagesAsync(displayLang);
}
