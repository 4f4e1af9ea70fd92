/*
 * Stateless helpers for parsing keys, file names, AI response text and times, and for building
 * cache keys. They keep no shared state, and only the nullable Ago overload calls another helper
 * here.
 */
using Microsoft.Maui.Controls;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace RenraVel.Helpers;

public static class Common
{
    /// <summary>
    /// The scope is taken after the first colon and the book before the first dot. For
    /// "bk.it.2:official" this gives ("bk", "it.2", "official"); a key with no dot or a leading dot
    /// leaves book empty and puts the whole part in item.
    /// </summary>
    public static (string book, string item, string scope) Split(string key)
    {
        var book = "";
        var item = "";
        var scope = "";

        var head = key.Split(':', 2);
        var main = head[0];
        if (head.Length > 1) scope = head[1];

        var dot = main.IndexOf('.');
        if (dot > 0)
        {
            book = main.Substring(0, dot);
            item = main[(dot + 1)..];
        }
        else item = main;

        return (book, item, scope);
    }


    // HELPER

    public static string EnsureExtension(string path, string ext)
    {
        // Any existing extension is replaced, so ("c/x.mp3", ".wav") becomes "c/x.wav"; a null
        // directory becomes "".
        ext = ext.TrimStart('.');
        var dir = Path.GetDirectoryName(path);
        var name = Path.GetFileNameWithoutExtension(path);
        return Path.Combine(dir ?? "", $"{name}.{ext}");
    }

    /// <summary>
    /// Text from every output_text part in every output item is joined with no separator; parts of
    /// other types are skipped, and an input with no output array gives an empty string.
    /// </summary>
    public static string ExtractResponsesText(JsonElement root)
    {
        // OpenAI Responses API: collects root.output[].content[] output_text parts
        if (root.TryGetProperty("output", out var output) && output.ValueKind == JsonValueKind.Array)
        {
            var sb = new StringBuilder();

            foreach (var item in output.EnumerateArray())
            {
                if (item.TryGetProperty("content", out var content) && content.ValueKind == JsonValueKind.Array)
                {
                    foreach (var part in content.EnumerateArray())
                    {
                        if (part.TryGetProperty("type", out var ptype) && ptype.GetString() == "output_text")
                        {
                            var text = part.GetProperty("text").GetString() ?? "";
                            sb.Append(text);
                        }
                    }
                }
            }

            return sb.ToString();
        }

        return string.Empty;
    }


    /// <summary>
    /// For "```json\n{..}\n```" the fence line up to the first newline is dropped, then the closing
    /// fence, giving "{..}"; input that does not start with a fence is only trimmed.
    /// </summary>
    public static string StripCodeFences(string s)
    {
        s = s.Trim();
        if (s.StartsWith("```"))
        {
            var nl = s.IndexOf('\n');
            if (nl >= 0) s = s[(nl + 1)..];
            if (s.EndsWith("```")) s = s[..^3];
        }
        return s.Trim();
    }
    /// <summary>
    /// Hashes "voice|speed|text" as UTF-8 with SHA-1 into 40 lowercase hex characters, so identical
    /// inputs always give the same key.
    /// </summary>
    public static string GetSafeKey(string text, string voice, int speed)
    {
        string source = $"{voice}|{speed}|{text}";

        using var sha1 = SHA1.Create();
        byte[] hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(source));

        var sb = new StringBuilder(hash.Length * 2);
        foreach (var b in hash)
            sb.Append(b.ToString("x2"));

        return sb.ToString();
    }

    /// <summary>
    /// The current time defaults to UtcNow, so t should be UTC; a future t gives a negative span
    /// and returns "just now".
    /// </summary>
    public static string Ago(this DateTime t, DateTime? now = null)
    {
        var n = (now ?? DateTime.UtcNow) - t;
        if (n.TotalDays >= 365) return $"{(int)(n.TotalDays / 365)} y(s) ago";
        // Units are truncated: 45 days gives 45/30 = 1.5, shown as "1 month(s) ago", and 400 days
        // gives "1 y(s) ago".
        if (n.TotalDays >= 30) return $"{(int)(n.TotalDays / 30)} month(s) ago";
        if (n.TotalDays >= 7) return $"{(int)(n.TotalDays / 7)} week(s) ago";
        if (n.TotalDays >= 1) return $"{(int)n.TotalDays} day(s) ago";
        if (n.TotalHours >= 1) return $"{(int)n.TotalHours} hour(s) ago";
        if (n.TotalMinutes >= 1) return $"{(int)n.TotalMinutes} minute(s) ago";
        return "just now";
    }
    /// <summary>
    /// Matching is case-sensitive, and any unknown scope falls back to Mixed, the all-in-one library.
    /// </summary>
    public static LessonScope GetScope(string scope)
    {
        // Because matching is case-sensitive, "Official" maps to Mixed, the same as "mylibrary".
        return scope switch
        {
            "official" => LessonScope.Official,
            "authored" => LessonScope.Authored,
            "published" => LessonScope.Published,
            "mylibrary" => LessonScope.Mixed,
            _ => LessonScope.Mixed // all!
        };
    }

    /// <summary>
    /// A null time shows as "-".
    /// </summary>
    public static string Ago(this DateTime? t, DateTime? now = null)
        => t.HasValue ? t.Value.Ago(now) : "-";
}
