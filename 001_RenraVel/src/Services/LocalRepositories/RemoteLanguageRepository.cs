/*
 * Answers language lookups by forwarding each of its four calls to an injected API client, passing
 * the display language through unchanged and returning the client's result as is.
 */
using Zalrator.Application.Models;
using RenraVel.Services.Remote;

namespace RenraVel.Services.LocalRepositories
{
    public class RemoteLanguageRepository : ILanguageRepository
    {
        private readonly ILanguageApiClient _client;
        /// <summary>
        /// The client is the only dependency; nothing is cached or given a local fallback here.
        /// </summary>
        public RemoteLanguageRepository(ILanguageApiClient client)
        {
            _client = client;
        }
        /// <summary>
        /// Returns null whenever the client does, since its result is passed through without a
        /// check.
        /// </summary>
        public async Task<LanguageItem?> GetAppLanguageAsync(string displayLang)
        {
            return await _client.GetAppLanguageAsync(displayLang);
        }

        public async Task<List<LanguageItem>> GetAppLanguagesAsync(string displayLang)
        {
            return await _client.GetAppLanguagesAsync(displayLang);
        }

        public async Task<List<LanguageItem>> GetTargetLanguagesAsync(string displayLang)
        {
            return await _client.GetTargetLanguagesAsync(displayLang);
        }

        public async Task<List<LanguageItem>> GetNativeLanguagesAsync(string displayLang)
        {
            return await _client.GetNativeLanguagesAsync(displayLang);
        }
    }
}
