/*
 * Null-tolerant conversions between string arrays, lists and joined text, where a null input
 * yields an empty list, array or string instead of throwing.
 */
namespace Zalrator.Data.Extensions;

public static class EnumerableExtension
{
    public static List<string> ToListEx(this string[]? source)
        => source?.ToList() ?? [];

    public static string[] ToArrayEx(this List<string>? source)
        => source?.ToArray() ?? Array.Empty<string>();

    public static string JoinAsString(this IEnumerable<string>? source, string separator = ",")
        => source != null ? string.Join(separator, source) : string.Empty;

    public static string JoinLinesAsContext(this IEnumerable<string>? lines)
        => lines?.JoinAsString(Environment.NewLine) ?? string.Empty;

    /// <summary>
    /// Full-width semicolons in each line become full-width slashes before the lines are joined
    /// with the platform newline, e.g. "a；b" becomes "a／b".
    /// </summary>
    public static string JoinLinesAsChunkContext(this IEnumerable<string>? lines)
        => lines?
            .ReplaceInAll("；", "／")
            .JoinLinesAsContext() ?? string.Empty;

    public static IEnumerable<string> ReplaceInAll(
    this IEnumerable<string>? source,
    string oldValue,
    string newValue)
    {
        if (source == null)
            return Enumerable.Empty<string>();

        // An empty oldValue would make string.Replace throw, so the source is returned unchanged;
        // otherwise null elements become empty strings and the Select is evaluated lazily.
        if (string.IsNullOrEmpty(oldValue))
            return source;

        return source.Select(s =>
            s?.Replace(oldValue, newValue) ?? string.Empty);
    }
}
