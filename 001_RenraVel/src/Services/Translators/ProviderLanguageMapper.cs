/*
 * Converts language tags between the app's internal form and the form a translation vendor
 * expects. Both directions normalize the tag and first check per-vendor override tables bound from
 * configuration, matched without regard to case on vendor and tag. Otherwise they fall back to
 * built-in rules that single out only the vendor named "azure"; any other vendor gets the
 * normalized tag from ToProvider or a canonical BCP 47 name from FromProvider.
 */
using Microsoft.Extensions.Options;
using System.Globalization;
using System.Runtime;

namespace RenraVel.Services.Translators;

public sealed class ProviderLanguageMapper : ILanguageMapper
{
    private readonly LanguageMapOptions _opt;
    public ProviderLanguageMapper(IOptions<LanguageMapOptions> opt) => _opt = opt.Value ?? new();
    public string ToProvider(string provider, string internalLang)
    {
        // Example: "zh_TW" normalizes to "zh-tw", and without an override Azure receives
        // "zh-Hant".
        var tag = Normalize(internalLang);
        if (_opt.Provider.TryGetValue(provider, out var map) &&
            map.Overrides.TryGetValue(tag, out var pl) && !string.IsNullOrWhiteSpace(pl))
            return pl;

        return provider.ToLowerInvariant() switch
        {
            "azure" => ToAzure(tag),
            _ => tag
        };
    }

    public string FromProvider(string provider, string providerLang)
    {
        var tag = Normalize(providerLang);
        if (_opt.Provider.TryGetValue(provider, out var map) &&
            map.ReverseOverrides.TryGetValue(tag, out var internalL) && !string.IsNullOrWhiteSpace(internalL))
            return internalL;

        return provider.ToLowerInvariant() switch
        {
            "azure" => tag switch { "zh-hant" => "zh-TW", "zh-hans" => "zh-CN", _ => CanonicalBcp47(tag) },
            _ => CanonicalBcp47(tag)
        };
    }

    private static string ToAzure(string tag)
        => tag switch
        {
            "zh" or "zh-cn" or "zh-sg" or "zh-hans" => "zh-Hans",
            "zh-tw" or "zh-hk" or "zh-mo" or "zh-hant" => "zh-Hant",

            // 可選：少數舊名相容（ISO 639-1/ISO 15924）
            "iw" => "he",   // 舊 Hebrew Code
            "in" => "id",   // 舊 Indonesian Code
            "jw" => "jv",   // 舊 Javanese Code
            "tl" => "fil",  // 常見的誤用；建議用菲律賓語 fil
            "no" => "nb",   // 挪威文 no → 書面/Bokmål nb
            _ => CanonicalBcp47(tag)
        };

    private static string CanonicalBcp47(string tag)
    {
        // Known cultures give .NET's own casing. When lookup throws, only the first two parts are
        // kept; a two-letter second part is upper-cased ("xx-yy" becomes "xx-YY") and longer ones,
        // such as scripts, keep their case.
        try { return CultureInfo.GetCultureInfo(tag).Name; }
        catch
        {
            var parts = tag.Split('-', StringSplitOptions.RemoveEmptyEntries);

            // ✅ 只有語言（沒有地區/腳本）
            // 例：fr / ja / vi / hr
            if (parts.Length == 1)
                return parts[0].ToLowerInvariant(); // 仍然輸出純語言碼

            if (parts.Length >= 2)
            {
                var lang = parts[0].ToLowerInvariant();
                var region = parts[1].Length == 2 ? parts[1].ToUpperInvariant() : parts[1];
                return $"{lang}-{region}";
            }

            return tag;
        }
    }

    /// <summary>
    /// Null becomes empty, underscores become hyphens and everything is lower-cased, so override
    /// keys and the switch cases match lowercase hyphenated tags.
    /// </summary>
    private static string Normalize(string s) => (s ?? "").Trim().Replace('_', '-').ToLowerInvariant();
}

public sealed class LanguageMapOptions
{
    public Dictionary<string, ProviderMap> Provider { get; set; } = new(StringComparer.OrdinalIgnoreCase);
}

public sealed class ProviderMap
{
    public Dictionary<string, string> Overrides { get; set; } = new(StringComparer.OrdinalIgnoreCase);
    public Dictionary<string, string> ReverseOverrides { get; set; } = new(StringComparer.OrdinalIgnoreCase);
}
