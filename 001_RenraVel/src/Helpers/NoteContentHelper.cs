/*
 * Cleans user-supplied note HTML with a single shared HtmlSanitizer whose default allowed tags and
 * attributes are extended. It also reduces HTML to plain text by stripping tags with a regex.
 */
using System.Text.RegularExpressions;
using Ganss.Xss;

namespace RenraVel.Helpers;

public static class NoteContentHelper
{
    private static HtmlSanitizer BuildSanitizer()
    {
        var s = new HtmlSanitizer();
        s.AllowedTags.UnionWith(new[]
        {
            "p","br","strong","em","u","s","sub","sup",
            "ul","ol","li","blockquote","code","pre",
            "h1","h2","h3","h4","h5","h6","span","div"
        });
        s.AllowedAttributes.UnionWith(new[]
        {
            "class"
        });

        return s;
    }

    // ✅ 静态实例（全局复用）
    private static readonly HtmlSanitizer _sanitizer = BuildSanitizer();

    public static string SanitizeHtml(string? raw)
    {
        raw ??= "";
        // Whitespace-only input is reduced to an empty string before sanitizing.
        var html = string.IsNullOrWhiteSpace(raw) ? "" : raw;

        return _sanitizer.Sanitize(html);
    }

    public static string ExtractPlainText(string? html)
    {
        if (string.IsNullOrWhiteSpace(html)) return "";

        // Each tag becomes a space so adjacent words don't merge. "<p>a</p><p>b</p>" becomes "a b"
        // after the next two steps. Entities are not decoded.
        var text = Regex.Replace(html, "<.*?>", " ");
        text = Regex.Replace(text, @"\s+", " ");
        return text.Trim();
    }
}
