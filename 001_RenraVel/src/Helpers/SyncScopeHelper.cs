/*
 * Builds and parses multi-part scope keys joined with '|'. Each part is percent-escaped with
 * Uri.EscapeDataString, so a '|' inside a part cannot break the split. Compose("a|b", "c") gives
 * "a%7Cb|c", and TrySplit2 turns that back into "a|b" and "c".
 */
using System;
using System.Linq;

namespace RenraVel.Helpers;

public static class SyncScopeHelper
{
    private const char Sep = '|';

    public static string Compose(params string[] parts) =>
        string.Join(Sep, parts.Select(Escape));

    public static string Compose1(string a) => Compose(a);
    public static string Compose2(string a, string b) => Compose(a, b);
    public static string Compose3(string a, string b, string c) => Compose(a, b, c);

    public static bool TrySplit2(string? scope, out string a, out string b)
    {
        // On any failure the outputs are empty strings rather than null.
        a = b = string.Empty;
        if (string.IsNullOrWhiteSpace(scope)) return false;
        var x = scope.Split(Sep);
        // A scope must have exactly two parts; one or three fail.
        if (x.Length != 2) return false;
        a = Unescape(x[0]); b = Unescape(x[1]);
        return true;
    }

    public static bool TrySplit(string? scope, int expectedCount, out string[] parts)
    {
        parts = Array.Empty<string>();
        if (string.IsNullOrWhiteSpace(scope)) return false;
        var x = scope.Split(Sep);
        // The part count must match expectedCount exactly, otherwise parts stays an empty array.
        if (x.Length != expectedCount) return false;
        parts = x.Select(Unescape).ToArray();
        return true;
    }

    // 避免全局符号冲突：简单转义
    private static string Escape(string s) => Uri.EscapeDataString(s ?? string.Empty);
    private static string Unescape(string s) => Uri.UnescapeDataString(s ?? string.Empty);
}
