using Zalrator.Contracts;

namespace Zalrator.Application.Helpers;

public static class LangHelper
{
    /// <summary>
    /// All listed Chinese variants map to "zh-Hans"; other values are lowercased, and null or blank
    /// becomes "en".
    /// </summary>
    public static string ToAzureDisplayLang(string langNative)
    {
        // 你 UI 只有這兩種中文，其他就走 ISO639-1（zh 或其他）
        string result = (langNative ?? "").Trim() switch
        {
            "zh-TW" => "zh-Hans",
            "zh-CN" => "zh-Hans",   // 雙語詞典常見是 zh-Hans
            "zh-Hant" => "zh-Hans",
            _ => NormalizeIso(langNative)
        };

        return result;
    }

    public static string NormalizeIso(string lang)
        => string.IsNullOrWhiteSpace(lang) ? "en" : lang.Trim().ToLowerInvariant();

    // Zalrator <-> ISO normalize rules.
    public static string NormalizeNative(string langNative)
    {
        // Only "zh-TW" is rewritten; other inputs return unchanged, including their casing.
        if (langNative.Equals("zh-TW", StringComparison.OrdinalIgnoreCase))
            return "zh-Hant";

        return langNative;
    }

    public static bool IsChinese(string lang)
     => lang.StartsWith("zh", StringComparison.OrdinalIgnoreCase);

    // 將 ja-JP 轉成 ja 等形式
    public static string NormalizeLang(string lang)
    {
        lang = (lang ?? "en").Trim().ToLowerInvariant();

        // Chinese variants stay as-is (zh-tw/zh-cn)
        if (lang.StartsWith("zh"))
            return CheckZh(lang, "zh-TW").ToLowerInvariant(); // zh-tw / zh-cn

        // strip region: ja-jp => ja
        if (lang.Contains('-'))
            return lang.Split('-')[0];

        return lang; // ja / ko / en / es / fr / de ...
    }

    // → map zh-TW / zh-Hant → zh-TW, zh-CN / zh-Hans → zh-CN
    public static string CheckZh(string culture, string? defValue = null)
    {
        // Underscores are accepted, so "zh_TW" matches like "zh-TW".
        culture = culture.Replace("_", "-");
        return culture.ToLowerInvariant() switch
        {
            "zh-hant" or "zh-hant-tw" or "zh-hant-hk" or "zh-hant-mo" or "zh-tw" or "zh-hk" or "zh-mo" => "zh-TW",
            "zh-hans" or "zh-hans-cn" or "zh-hans-sg" or "zh-cn" or "zh-sg" => "zh-CN",
            _ => defValue ?? culture
        };
    }

    public static bool IsEuropeanLang(string lang)
    {
        lang = LangHelper.NormalizeLang(lang);
        // After normalization Chinese is always "zh-tw" or "zh-cn"; the "zh" check never matches.
        return !(lang == "ja" || lang == "ko" || lang == "zh" || lang == "zh-tw" || lang == "zh-cn");
    }
}
