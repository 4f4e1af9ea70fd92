
/*
 * Converts UsageFeature values to lowercase keys and back; any other feature maps to "llm", and
 * any unrecognized or null string parses as Llm.
 */
namespace Zalrator.Application.Extensions;

public static class UsageFeatureExtensions
{
    public static string ToKey(this UsageFeature f) => f switch
    {
        UsageFeature.Tts        => "tts",
        UsageFeature.Translator => "translator",
        _                       => "llm",
    };

    public static UsageFeature Parse(string s) => (s ?? "").ToLowerInvariant() switch
    {
        "tts"        => UsageFeature.Tts,
        "translator" => UsageFeature.Translator,
        _            => UsageFeature.Llm
    };
}
