/*
 * Builds SSML for text-to-speech playback of lesson items, together with helpers for escaping,
 * per-provider speaking rates, repeated phrases with pauses and hash keys. BuildSsmlSegments walks
 * the items once. It turns each target phrase into a voice block, optionally followed by the
 * native line and a repeated tail. The blocks are packed into batches, each wrapped in its own
 * speak element. An empty items list yields an empty list.
 */
using Zalrator.Contracts.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;

namespace Zalrator.Contracts.Helpers;

public class TtsHelper
{
    public static List<string> BuildSsmlSegments(string provider, IEnumerable<LessonItemDto> items,
        string targetVoice, string nativeVoice, int maxLength = 6000, int speed = 100, int repeatFirst = 1,
        int pauseMs = 0, bool playNative = false, int repeatLast = 0, bool byChunk=false)
    {
        var useWrapSpeak = true;
        // A zero pause is treated as 500 ms. A negative pause leaves groupBreak empty and reaches
        // InsertBreaks unchanged.
        if (pauseMs == 0)
            pauseMs = 500;

        var prosodyRate = TtsHelper.GetProsodyRate(speed, provider);

        string groupBreak = pauseMs > 0 ? $" <break time=\"{pauseMs}ms\" /> " : "";
        var batches = new List<string>();
        var sb = new StringBuilder(); // Use StringBuilder for Performance
        string? segment;
        string ssmlNonPlay;
        string ssmlPlay = "";
        foreach (var row in items)
        {
            segment = EncodeText(row.Target) + " ";
            // The appended space leaves a blank target whitespace-only, so a row whose Target is
            // null, empty or blank is skipped here.
            if (string.IsNullOrWhiteSpace(segment))
                continue;
            if(repeatFirst > 0)
            {
                string xx;
                if(!byChunk)
                {
                    xx = TtsHelper.EncodeText(row.Target);
                }
                else
                {
                    xx = TtsHelper.EncodeText(row.TargetChunks);
                }
                    // InsertBreaks repeats the phrase repeatFirst times with a pause after each
                    // copy, splitting first on full-width slashes.
                    xx = InsertBreaks(xx, repeatFirst, pauseMs);
                ssmlNonPlay = $"<voice name=\"{targetVoice}\"><prosody rate=\"{prosodyRate}\">{xx}{groupBreak}</prosody></voice>";
                ssmlPlay = ssmlNonPlay;
            }

            // 檢查加入這段文字後是否會超過長度限制
            if (sb.Length + ssmlPlay!.ToString().Length > maxLength)
            {
                // Flushes the current batch before adding a block that would push it past
                // maxLength. The check counts only the target block, so the native line, the
                // repeated tail and the wrapper can take a batch past the limit.
                var batchBuilder = new StringBuilder();

                if (useWrapSpeak)
                    batchBuilder.AppendLine("<speak version='1.0' xmlns='http://www.w3.org/2001/10/synthesis'  xml:lang='en-US'>");
                batchBuilder.Append(sb.ToString());

                if (useWrapSpeak)
                    batchBuilder.AppendLine("</speak>");
                batches.Add(batchBuilder.ToString());

                sb.Clear();
            }

            sb.AppendLine(ssmlPlay!.ToString());
            if (playNative)
            {
                // The native line has no prosody element, so speed does not affect it.
                sb.AppendLine($"<voice name=\"{nativeVoice}\">{EncodeText(row.Native)}</voice>");
            }
            if(repeatLast > 0)
            {
                // Repeats the encoded segment with its trailing space, without breaks: "Hola "
                // with repeatLast 2 gives "Hola Hola ".
                var repeatedSegment = new StringBuilder(segment.Length * repeatLast)
                    .Insert(0, segment, repeatLast)
                    .ToString();
                sb.AppendLine($"<voice name=\"{targetVoice}\">{repeatedSegment}</voice>");
            }
        }

        // 收尾最後一批
        if (sb.Length > 0)
        {
            var batchBuilder = new StringBuilder();

            if (useWrapSpeak)
                batchBuilder.AppendLine("<speak version='1.0' xmlns='http://www.w3.org/2001/10/synthesis'  xml:lang='en-US'>");
            batchBuilder.Append(sb.ToString());

            if (useWrapSpeak)
                batchBuilder.AppendLine("</speak>");
            batches.Add(batchBuilder.ToString());
        }

        return batches;
    }

    // 加入 SSML 格式化輔助方法
    public static string WrapSpeak(string lang, string voice, string inner, string prosodyRate = "0%")
    => $"<speak version='1.0' xmlns='http://www.w3.org/2001/10/synthesis' xml:lang='{lang}'>\r\n  <voice name='{voice}'>\r\n    <prosody rate='{prosodyRate}'>\r\n      {inner}\r\n    </prosody>\r\n  </voice>\r\n</speak>";

    /// <summary>
    /// Drops slashes from the IPA, so "/kæt/" becomes "kæt", escapes both parts, and appends a 250
    /// ms break.
    /// </summary>
    public static string SsmlLetterSound(string keyText, string ipa)
    {
        ipa = ipa.Replace("/", "");
        return $"<phoneme alphabet='ipa' ph='{Escape(ipa)}'>{Escape(keyText)}</phoneme>" +
        $"<break time='250ms'/>";
    }
    /// <summary>
    /// Example: "A／B" with repeatFirst 2 and pauseMs 500 gives A, A, B, B, each followed by a 500
    /// ms break. Unslashed text with repeatFirst 1 and no pause is returned unchanged.
    /// </summary>
    private static string InsertBreaks(string text, int repeatFirst = 1, int pauseMs = 0)
    {
        if (text == null)
            return "";
        var hasSlash = text.Contains('／');
        if (!hasSlash && repeatFirst == 1 && pauseMs <= 0)
            return text;
        string t = "";
        var breakTime = $"<break time=\"{pauseMs}ms\"/>";
        if (!hasSlash)
        {
            t = new StringBuilder((text.Length + breakTime.Length) * repeatFirst)
               .Insert(0, text + breakTime, repeatFirst)
               .ToString();
        }
        else
        {
            var phases = text.Split('／');
            for (int i = 0; i < phases.Length; i++)
            {
                t += new StringBuilder((phases[i].Length + breakTime.Length) * repeatFirst)
               .Insert(0, phases[i] + breakTime, repeatFirst)
               .ToString();
            }
        }
        return t;
    }
    private static string Escape(string text) => SecurityElement.Escape(text);
    /// <summary>
    /// Azure takes a percentage offset, so speed 150 gives "50%" and 10 clamps to "-75%". Google
    /// takes a multiplier, so 150 gives "1.5" and 10 clamps to "0.25".
    /// </summary>
    public static string GetProsodyRate(int speed, string provider)
    {
        // azure: Rate 是百分比 -75% ~ 300%，換算用 speed - 100
        if (provider == "azure")
            return $"{Math.Clamp(speed - 100, -75, 300)}%";

        // google: 倍率 0.25 ~ 4.0
        if (provider == "google")
            return Math.Clamp((speed / 100.0), 0.25, 4.0).ToString("0.##");

        // openai / 其他：一律 0%
        return "0%";
    }

    /// <summary>
    /// Ampersands are replaced first so the entities added for &lt; and &gt; are not escaped twice.
    /// Quotes are left alone, which works for element text but not for attribute values.
    /// </summary>
    public static string EncodeText(string text)
    {
        if (string.IsNullOrEmpty(text)) return string.Empty;
        return text
            .Replace("&", "&amp;")
            .Replace("<", "&lt;")
            .Replace(">", "&gt;");
    }

    /// <summary>
    /// Joins language, text and speed with "|" before hashing, so the same phrase at another speed
    /// gets a different 24-character key.
    /// </summary>
    public static string GetHashKey(string langTarget, string text, int speed)
    {
        string raw = $"{langTarget}|{text}|{speed}";

        return KeyHelper.Sha256_24(raw);
    }
}
