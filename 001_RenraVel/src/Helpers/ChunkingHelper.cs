/*
 * Converts between a pipe-delimited chunk string and its pieces. Splitting trims each piece and
 * drops empty ones, and the two join methods rebuild either a spaced sentence or the pipe form.
 */
using System;
using System.Collections.Generic;

namespace RenraVel.Helpers;

public static class ChunkingHelper
{
    public static string[] SplitChunks(string? targetChunks)
    {
        if (string.IsNullOrWhiteSpace(targetChunks)) return Array.Empty<string>();

        // Full-width pipes are treated like plain pipes
        return targetChunks
            .Replace("｜", "|")
            .Split('|', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
    }

    public static string JoinChunksAsSentence(string? targetChunks)
    {
        var parts = SplitChunks(targetChunks);
        // For "a |  b  c || d": the split gives "a", "b  c", "d", the join gives "a b  c d", and
        // the regex collapses that to "a b c d".
        return System.Text.RegularExpressions.Regex
            .Replace(string.Join(' ', parts), @"\s+", " ").Trim();
    }
    public static string JoinChunksWithPipe(IEnumerable<string>? chunks)
    {
        return string.Join('|', chunks ?? Array.Empty<string>());
    }
}
