/*
 * Renders one sentence as an HTML div holding a speak button and clickable token spans. Tokens are
 * walked in start order against a cursor. Gaps between tokens are copied as encoded text. Word
 * tokens that have a lexeme key become spans carrying their offsets, key, base form, reading and
 * part of speech, and every other token is written as plain text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Zalrator.Contracts.Shared;

namespace Zalrator.Application.Helpers;

public static class ReadingHtmlTokenRenderer
{
    
    public static string BuildTokenizedSpans(
        string lessonItemUid,
        string langTarget,
        string text,
        IReadOnlyList<SegmentToken> tokens)
    {
        static string Enc(string? s) => WebUtility.HtmlEncode(s ?? "");
        var sb = new StringBuilder();
        int cursor = 0;
        sb.Append($"\r\n<div class=\"sentence\" data-lesson-item-uid=\"{lessonItemUid}\">");
        sb.Append($"\r\n  <button class=\"spk\" data-tts=\"SENT\" data-text=\"{Enc(text)}\" >📢</button>");
        foreach (var t in tokens.OrderBy(x => x.Start))
        {
            // A token that overlaps text already written is skipped, so overlapping tokens never
            // duplicate characters; for tokens [0,4) and [2,5), only the first is emitted.
            if (t.Start < cursor) continue;

            if (t.Start > cursor)
                sb.Append(Enc(text.Substring(cursor, t.Start - cursor)));

            // Start and End must lie within text, or Substring throws.
            var surface = text.Substring(t.Start, t.End - t.Start);
            // The base form prefers DictionaryForm, then Lemma, then the raw surface.
            var baseForm = t.DictionaryForm ?? t.Lemma ?? surface;
            var reading = t.Reading ?? "";
            var pos = t.Pos ?? "";
            var term = !string.IsNullOrWhiteSpace(reading) && t.Kind == SegmentTokenKind.Word
                ? $"<ruby>{Enc(surface)}<rt>{Enc(reading)}</rt></ruby>"
                : Enc(surface);
            // Ruby markup only appears inside word spans, because non-word tokens take this branch
            // and ignore the term built above.
            if (t.Kind != SegmentTokenKind.Word || string.IsNullOrWhiteSpace(t.LexemeKey))
            {
                // 標點/空白：不可點，也不可存
                sb.Append(WebUtility.HtmlEncode(t.Text));
            }
            else
            {
                var termKey = t.LexemeKey;
                sb.Append($@"
  <span class=""tk""
        data-s=""{t.Start}""
        data-e=""{t.End}""
        data-text=""{Enc(surface)}""
        data-key=""{Enc(termKey)}""
        data-base=""{Enc(baseForm)}""
        data-reading=""{Enc(reading)}""
        data-pos=""{Enc(pos)}"">{term}</span>");
            }

            cursor = t.End;
        }

        // Text after the last token is appended encoded, so the output covers the whole sentence.
        if (cursor < text.Length)
            sb.Append(Enc(text.Substring(cursor)));
        sb.Append("\r\n</div>");

        return sb.ToString();
    }

    private static string MakeTermKey(string lang, string token) => lang + ":" + token.Trim().ToLowerInvariant();

}
