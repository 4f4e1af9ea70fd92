/*
 * Maps a LessonType to a localized display name by looking up a resource key built from the enum
 * member name.
 */
using System.Globalization;
using RenraVel.Resources.Strings;

namespace RenraVel;

public static class LessonTypeExtensions
{
    /// <summary>
    /// 依目前語系解析課程類型的顯示名稱。
    /// 回退順序：指定 cultureInfo → ResourceManager 預設 → 列舉名稱。
    /// </summary>
    public static string ToDisplayName(this LessonType type, string langCode)
    {
        string key = $"LessonType_{type}";
        var cultureInfo = new CultureInfo(langCode);
        // An unknown culture name in langCode throws from the CultureInfo constructor before any
        // lookup happens.
        return AppResources.ResourceManager.GetString(key, cultureInfo) ?? type.ToString();
    }
}
