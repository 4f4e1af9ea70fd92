/*
 * A timed subtitle cue; Duration and Length derive from its times and tag-stripped text.
 */
using System;
using System.Text.RegularExpressions;

namespace Zalrator.Contracts.Shared;

public sealed record Cue(TimeSpan Start, TimeSpan End, string Text)
{
    public double Duration => (End - Start).TotalSeconds;
    public int Length => Strip(Text).Length;
    /// <summary>
    /// Drops carriage returns and angle-bracket tags, then trims, so "&lt;i&gt;Hi&lt;/i&gt;\r"
    /// becomes "Hi" and Length is 2.
    /// </summary>
    public static string Strip(string s)
        => Regex.Replace(s.Replace("\r", ""), @"<[^>]+>", "").Trim();
}
