namespace RenraVel.Storage;

/// <summary>
/// Provides access to user-owned API keys stored in secure storage for various cloud services.
/// </summary>
public interface IUserOwnedKeyStore
{
    /// <summary>
    /// Determines whether an OpenAI API key is present in secure storage.
    /// </summary>
    bool HasOpenAiKey();

    /// <summary>
    /// Determines whether Azure Translator credentials (key and region) are complete in secure storage.
    /// </summary>
    bool HasAzureTranslatorKey();

    /// <summary>
    /// Gets the OpenAI API key from secure storage if present and non-empty.
    /// </summary>
    string? GetOpenAiKey();

    /// <summary>
    /// Gets the Azure Translator key and region as a tuple if both are present; otherwise returns (null, null).
    /// </summary>
    (string? key, string? region) GetAzureTranslatorKeyAndRegion();
}
