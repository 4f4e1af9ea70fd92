/*
 * Endpoint base, bearer key and model name used by the direct OpenAI provider.
 */
namespace RenraVel.Services.Translators;

public sealed class OpenAiTranslatorOptions
{
    public string BaseUrl { get; set; } = "https://api.openai.com/v1/";
    public string ApiKey { get; set; } = "";
    public string Model { get; set; } = "gpt-4o-mini";
}
