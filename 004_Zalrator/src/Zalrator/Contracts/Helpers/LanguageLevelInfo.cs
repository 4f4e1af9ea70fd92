/*
 * Describes the proficiency-level scheme for a language: the standard's name, a display range, a
 * sample level and a regex for valid levels. Japanese, Chinese and Korean have their own schemes.
 */
using System;
using System.Collections.Generic;

namespace Zalrator.Contracts.Helpers;

public class LanguageLevelInfo
{
    public string Standard { get; set; } = "";
    public string Range { get; set; } = "";
    public string Example { get; set; } = "";
    public string Pattern { get; set; } = "";

    public static LanguageLevelInfo GetInfo(string language)
    {
        // The lookup is exact and case-sensitive, so "ZH-TW" or plain "zh" falls back to CEFR; a
        // null language throws.
        return CustomLevelMap.TryGetValue(language, out var info) ? info : DefaultCEFR;
    }

    private static readonly LanguageLevelInfo DefaultCEFR = new()
    {
        Standard = "CEFR",
        Range = "A1~C2",
        Example = "A1",
        Pattern = "A[1-2]|B[1-2]|C[1-2]"
    };

    /// <summary>
    /// The same instances are returned on every lookup and their properties have setters, so
    /// changing a returned object changes it for every later caller.
    /// </summary>
    private static readonly Dictionary<string, LanguageLevelInfo> CustomLevelMap = new()
    {
        ["ja"] = new() { Standard = "JLPT", Range = "N5~N1", Example = "N5", Pattern = "N[1-5]" },
        ["zh-TW"] = new() { Standard = "HSK", Range = "HSK1~HSK6", Example = "HSK1", Pattern = "HSK[1-6]" },
        ["zh-CN"] = new() { Standard = "HSK", Range = "HSK1~HSK6", Example = "HSK1", Pattern = "HSK[1-6]" },
        ["ko"] = new() { Standard = "TOPIK", Range = "TOPIK1~TOPIK6", Example = "TOPIK1", Pattern = "TOPIK[1-6]" },
    };
}
