/*
 * Maps a VisibilityLevel to a localized display name by looking up a resource key built from the
 * enum member name.
 */
using System.Globalization;
using RenraVel.Resources.Strings;

namespace RenraVel;

public static class LessonVisibilityExtensions
{
    /// <summary>
    /// 依目前語系解析課程可見度的顯示名稱。
    /// 回退順序：指定 cultureInfo → ResourceManager 預設 → 列舉名稱。
    /// </summary>
    public static string ToDisplayName(this VisibilityLevel visibility, string langCode)
    {
        // The key uses the same prefix as the lesson type keys, followed by the visibility member
        // name.
        string key = $"LessonType_{visibility}";
        var cultureInfo = new CultureInfo(langCode);
        return AppResources.ResourceManager.GetString(key, cultureInfo) ?? visibility.ToString();
    }
}
