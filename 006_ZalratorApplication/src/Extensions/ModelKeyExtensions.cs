
namespace Zalrator.Application.Extensions;

public static class ModelKeyExtensions
{
    public static string ToProviderKey(this AiProvider provider) => provider switch
    {
        AiProvider.Azure  => "azure",
        AiProvider.Google => "google",
        AiProvider.OpenAI => "openai",
        _ => throw new ArgumentOutOfRangeException(nameof(provider), provider, null)
    };

    /// <summary>
    /// Models without an explicit case use their lowercased enum name, so renaming an enum member
    /// changes the key.
    /// </summary>
    public static string ToModelKey(this AiModel model)
        => model switch
        {
            AiModel.Gpt5Nano => "gpt5-nano",
            AiModel.Gpt4oMini => "gpt-4o-mini",
            // TTS persistent style id 從 2000 起跳（見 AiModel enum 註解）
            AiModel.AzureNeural => "neural",
            AiModel.GoogleWaveNet => "wavenet",
            _ => model.ToString().ToLowerInvariant(),
        };
    /// <summary>
    /// Builds a pricing lookup key as feature.provider.model, e.g. Azure with Gpt4oMini and the
    /// default feature gives "llm.azure.gpt-4o-mini". Unknown providers throw; unmapped models fall
    /// back to their lowercased enum name.
    /// </summary>
    public static string ToPriceRefKey(this AiProvider provider, AiModel model, string feature = "llm")
    {
        var p = provider.ToProviderKey();
        var m = model.ToModelKey();
        return $"{feature}.{p}.{m}";
    }
}
