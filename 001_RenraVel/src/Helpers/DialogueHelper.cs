/*
 * Splits raw dialogue text into speaker and utterance pairs, and derives the distinct speakers
 * from them. PreprocessDialogue accepts CRLF, CR or LF line ends, trims each line, drops blank
 * lines and strips one pair of outer quotes. GetSpeakers reuses that parsing, so both agree on
 * what counts as a speaker.
 */
using System;
using System.Collections.Generic;

namespace RenraVel.Helpers;

public record DialogueLine(string Speaker, string Utterance);
/// <summary>
/// 對話輔助工具
/// </summary>
public static class DialogueHelper
{
    /// <summary>
    /// Pairs are tried in this order, and only a matching open and close pair around the whole
    /// string is removed.
    /// </summary>
    private static readonly (char open, char close)[] QuotePairs =
    {
        ('"', '"'), ('\'', '\''),
        ('“', '”'), ('‘', '’'),
        ('「', '」'), ('『', '』')
    };

    /// <summary>
    /// 處理對話多行字串
    /// </summary>
    /// <param name="contextRaw"></param>
    /// <param name="maxSpeakerLen"></param>
    /// <returns></returns>
    public static List<DialogueLine> PreprocessDialogue(string? contextRaw, int maxSpeakerLen = 20)
    {
        var lines = new List<DialogueLine>();
        if (string.IsNullOrWhiteSpace(contextRaw))
            return lines;

        var rawLines = contextRaw.Replace("\r\n", "\n").Replace("\r", "\n").Split('\n');

        foreach (var ln in rawLines)
        {
            var t = ln.Trim();
            if (string.IsNullOrEmpty(t))
                continue;

            var speaker = "";
            var utter = t;
            // Only the first ASCII colon splits the line. For "Amy: "Hi"" the speaker is Amy and
            // the utterance is Hi. A colon at index 0, or a head longer than maxSpeakerLen, keeps
            // the whole line as narration with an empty speaker.
            var idx = t.IndexOf(':');
            if (idx > 0)
            {
                var head = t.Substring(0, idx).Trim();
                var rest = t.Substring(idx + 1).Trim();
                if (head.Length <= maxSpeakerLen)
                {
                    speaker = head;
                    utter = rest;
                }
            }
            // 去掉前後引號
            utter = StripOuterQuotes(utter);
            lines.Add(new DialogueLine(speaker, utter));
        }
        return lines;
    }

    /// <summary>
    /// 去掉前後引號
    /// </summary>
    /// <param name="s"></param>
    /// <returns></returns>
    private static string StripOuterQuotes(string s)
    {
        if (string.IsNullOrEmpty(s) || s.Length < 2)
            return s;

        s = s.Trim();

        // Only one layer is removed, so ""x"" becomes "x", and mismatched pairs such as 「x" are
        // left unchanged.
        foreach (var (open, close) in QuotePairs)
        {
            if (s.Length >= 2 && s[0] == open && s[s.Length - 1] == close)
            {
                s = s.Substring(1, s.Length - 2).Trim();
                break;
            }
        }
        return s;
    }
}

/// <summary>
/// Ai對話 從對話內容提取說話角色
/// </summary>
public static class SpeakerExtractor
{
    /// <summary>
    /// 取得說話角色（旁白以空字串表示）
    /// </summary>
    /// <param name="contextRaw"></param>
    /// <param name="maxSpeakerLen"></param>
    /// <param name="includeNarrator"></param>
    /// <returns></returns>
    public static List<string> GetSpeakers(string? contextRaw, int maxSpeakerLen = 20, bool includeNarrator = true)
    {
        // Speakers keep the order of their first appearance. The HashSet drops repeats, and lines
        // without a speaker only set hasNarrator.
        var seen = new HashSet<string>();
        var speakers = new List<string>();
        bool hasNarrator = false;

        foreach (var line in DialogueHelper.PreprocessDialogue(contextRaw, maxSpeakerLen))
        {
            if (string.IsNullOrWhiteSpace(line.Speaker))
            {
                hasNarrator = true;
                continue;
            }

            if (seen.Add(line.Speaker))
                speakers.Add(line.Speaker);
        }

        // The narrator, written as an empty string, goes first, and only when some line had no
        // speaker.
        if (includeNarrator && hasNarrator)
            speakers.Insert(0, "");  // 特別代表旁白

        return speakers;
    }
}
