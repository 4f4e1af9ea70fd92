namespace RenraVel.Services.Translators;

/// <summary>
/// Provides bidirectional language code mapping between the application's
/// internal language codes and each translation provider's language codes.
/// </summary>
public interface ILanguageMapper
{
    /// <summary>
    /// Converts an internal language code to the specified provider's language code.
    /// </summary>
    /// <param name="provider">Provider key (e.g. DbConstants.ProviderOpenAi).</param>
    /// <param name="internalLang">App internal code (e.g. "en-GB", "ar", "he").</param>
    /// <returns>Provider-specific language code (e.g. "zh-HANS", "si", "he").</returns>
    string ToProvider(string provider, string internalLang);

    /// <summary>
    /// Converts a provider language code back to the app's internal language code.
    /// </summary>
    /// <param name="provider">Provider key (e.g. DbConstants.ProviderOpenAi).</param>
    /// <param name="providerLang">Language code returned by the provider (e.g. "zh-Hans", "zul").</param>
    /// <returns>App internal language code.</returns>
    string FromProvider(string provider, string providerLang);
}
