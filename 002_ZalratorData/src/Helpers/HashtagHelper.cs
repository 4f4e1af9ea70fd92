/*
 * Pulls hashtags out of memo text and normalizes tag keys to lowercase without the leading '#'.
 */
using System.Text.RegularExpressions;

namespace Zalrator.Data.Helpers;

public static class HashtagHelper
{
    private static readonly Regex TagRegex =
        new(@"#([A-Za-z0-9\p{L}\-_\u4E00-\u9FFF]+)", RegexOptions.Compiled);

        public static List<string> Extract(string? memo)
        {
            if (string.IsNullOrWhiteSpace(memo))
                return new();

            // Matches keep their '#', are lowercased and deduplicated in first-seen order; e.g.
            // "#Go #go #C++" gives "#go" and "#c".
            return TagRegex
                .Matches(memo)
                .Select(m => m.Value.ToLowerInvariant())
                .Distinct()
                .ToList();
        }
        public static string NormalizeKey(string? tagOrKey)
        {
            if (string.IsNullOrWhiteSpace(tagOrKey))
                return string.Empty;

            var t = tagOrKey.Trim();

            // Only one leading '#' is removed after trimming, so "##tag" becomes "#tag".
            if (t.StartsWith("#"))
                t = t[1..];

            return t.ToLowerInvariant();
        }
    }
