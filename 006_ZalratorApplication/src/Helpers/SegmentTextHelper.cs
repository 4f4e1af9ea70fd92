/*
 * Decides whether a token text is ignorable punctuation: blank strings and a fixed set of single
 * ASCII and CJK punctuation characters count, and longer text never does.
 */
namespace Zalrator.Application.Helpers;


/// <summary>
/// Segmentation 的文字層判斷（可反覆調整而不動到分詞 pipeline 本體）
/// </summary>
public static class SegmentTextHelper
{
    /// <summary>
    /// 這些字元一律不當成單字（不分詞、不能查、不能存）。
    /// 備註：這裡做最小版本（單字元判斷），之後要升級可改 Regex / Unicode categories。
    /// </summary>
    public static bool IsIgnorablePunctuation(string text)
    {
        if (string.IsNullOrWhiteSpace(text)) return true;

        // 單字元且屬於常見標點
        if (text.Length == 1)
        {
            return text[0] switch
            {
                '.' or ',' or '!' or '?' or ':' or ';' or '"' or '\'' or
                '(' or ')' or '[' or ']' or '{' or '}' or
                '-' or '—' or '…' or '、' or '。' or
                '「' or '」' or '『' or '』' or '・' or
                '！' or '？' or '：' or '；' or '（' or '）' => true,
                _ => false
            };
        }

        // Multi-character text such as "..." or "?!" is not ignorable here, even when every
        // character is punctuation.
        return false;
    }
}
