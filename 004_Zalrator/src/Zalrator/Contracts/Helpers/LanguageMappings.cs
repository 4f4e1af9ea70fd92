/*
 * Maps language codes to English and Chinese display names through one static dictionary shared by
 * both lookups. Each lookup returns the code itself when the code is not in the table. Callers
 * therefore get a displayable string rather than null or an exception for any unknown non-null
 * code. Adding a language means adding one entry with both names.
 */
using System.Collections.Generic;

namespace Zalrator.Contracts.Helpers;

public static class LanguageMappings
{
    /// <summary>
    /// Keys use the dictionary's default case-sensitive comparison, so "zh-tw" or "EN" are not
    /// found. The field is readonly, but the dictionary is not, so code elsewhere could still add
    /// or change entries at runtime for every caller.
    /// </summary>
    public static readonly Dictionary<string, (string EnglishName, string ChineseName)> CodeToName =
    new()
    {
        { "en",     ("English",                "英文") },
        { "zh-TW",  ("Traditional Chinese",    "繁體中文") },
        { "zh-CN",  ("Simplified Chinese",     "簡體中文") },
        { "ja",     ("Japanese",               "日文") },
        { "ko",     ("Korean",                 "韓文") },
        { "es",     ("Spanish",                "西班牙文") },
        { "fr",     ("French",                 "法文") },
        { "de",     ("German",                 "德文") },
        { "it",     ("Italian",                "義大利文") },
        { "pt",     ("Portuguese",             "葡萄牙文") },
        { "ru",     ("Russian",                "俄文") },
        { "ar",     ("Arabic",                 "阿拉伯文") },
        { "hi",     ("Hindi",                  "印地文") },
        { "th",     ("Thai",                   "泰文") },
        { "vi",     ("Vietnamese",             "越南文") },
        { "id",     ("Indonesian",             "印尼文") },
        { "ms",     ("Malay",                  "馬來文") },
        { "tr",     ("Turkish",                "土耳其文") },
        { "pl",     ("Polish",                 "波蘭文") },
        { "nl",     ("Dutch",                  "荷蘭文") },
        { "sv",     ("Swedish",                "瑞典文") },
        { "fi",     ("Finnish",                "芬蘭文") },
        { "no",     ("Norwegian",              "挪威文") },
        { "da",     ("Danish",                 "丹麥文") },
        { "el",     ("Greek",                  "希臘文") },
        { "he",     ("Hebrew",                 "希伯來文") },
        { "cs",     ("Czech",                  "捷克文") },
        { "hu",     ("Hungarian",              "匈牙利文") },
        { "ro",     ("Romanian",               "羅馬尼亞文") },
        { "sk",     ("Slovak",                 "斯洛伐克文") },
        { "uk",     ("Ukrainian",              "烏克蘭文") },
        { "bg",     ("Bulgarian",              "保加利亞文") },
        { "sr",     ("Serbian",                "塞爾維亞文") },
        { "hr",     ("Croatian",               "克羅埃西亞文") },
        { "sl",     ("Slovenian",              "斯洛維尼亞文") },
        { "et",     ("Estonian",               "愛沙尼亞文") },
        { "lv",     ("Latvian",                "拉脫維亞文") },
        { "lt",     ("Lithuanian",             "立陶宛文") }
    };

    /// <summary>
    /// Example: "ja" gives "Japanese", while an unlisted code such as "xx" comes back as "xx"; a
    /// null code throws ArgumentNullException.
    /// </summary>
    public static string GetEnglishName(string code)
        => CodeToName.TryGetValue(code, out var names) ? names.EnglishName : code;

    /// <summary>
    /// Uses the same fallback as GetEnglishName: "ko" gives "韓文", and an unknown code returns
    /// itself unchanged.
    /// </summary>
    public static string GetChineseName(string code)
        => CodeToName.TryGetValue(code, out var names) ? names.ChineseName : code;
}
