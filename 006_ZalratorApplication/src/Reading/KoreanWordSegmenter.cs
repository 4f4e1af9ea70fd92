/*
 * Splits Korean text into word tokens with a regex and resolves caret and range lookups against
 * those tokens. Tokenize keeps runs of Hangul syllables, digits or ASCII letters as Word tokens,
 * each with one common particle stripped for its lemma. ResolveAt and ResolveRange re-tokenize the
 * whole text on every call.
 */
namespace Zalrator.Application.Reading;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Zalrator.Application.Helpers;
using Zalrator.Contracts.Shared;

public sealed class KoreanWordSegmenter : IWordSegmenter
{
    // Hangul syllables + ASCII alnum
    private static readonly Regex TokenRegex =
        new(@"[\p{IsHangulSyllables}]+|[0-9]+|[a-zA-Z]+", RegexOptions.Compiled);

    public IReadOnlyList<SegmentToken> Tokenize(string langTarget, string text, SegmentOptions? options = null)
    {
        if (string.IsNullOrWhiteSpace(text))
            return Array.Empty<SegmentToken>();

        var list = new List<SegmentToken>();

        // Characters outside those runs, such as spaces, punctuation, Hanja or lone jamo, produce
        // no token, so token offsets skip over them.
        var matches = TokenRegex.Matches(text);
        foreach (Match m in matches)
        {
            var s = m.Value;
            var start = m.Index;
            var endEx = m.Index + m.Length;

            // 保守 lemma：只做超保守正規化（可先返回字面本身）
            var lemma = NormalizeKoreanWord(s);

            // Passing the lemma as the dictionary form makes the key use it: "학교에서" with "ko-KR"
            // becomes "ko:학교".
            var lexemeKey = LexemeHelper.MakeLexemeKey(langTarget, s, lemma, lemma);

            list.Add(new SegmentToken(
                Text: s,
                Start: start,
                End: endEx,
                Kind: SegmentTokenKind.Word,
                Lemma: lemma,
                DictionaryForm: lemma,
                LexemeKey: lexemeKey));
        }

        return list;
    }

    public SegmentSelection ResolveAt(string langTarget, string text, int caretIndex, SegmentOptions? options = null)
    {
        var tokens = Tokenize(langTarget, text, options);

        var hit = tokens.FirstOrDefault(x => x.Start <= caretIndex && caretIndex < x.End);
        // The caret is not clamped, so a caret on a gap or outside the text gives an empty
        // selection at that caret.
        if (hit == null)
            return new SegmentSelection(
                Text: "", Start: caretIndex, End: caretIndex,
                TokensInside: Array.Empty<SegmentToken>());

        return new SegmentSelection(hit.Text, hit.Start, hit.End, new[] { hit });
    }

    public SegmentSelection ResolveRange(string langTarget, string text, int start, int end, SegmentOptions? options = null)
    {
        // 這個函式常用於「滑鼠拉區間選取」，先給保守版本：挑所有相交 token，回傳整體 span
        start = Math.Clamp(start, 0, text.Length);
        // With end below start, this overload swaps them so Substring never gets a negative
        // length.
        end = Math.Clamp(end, 0, text.Length);
        if (end < start)
            (start, end) = (end, start);

        var tokens = Tokenize(langTarget, text, options);
        // Every token that crosses the range is picked, and the span widens to whole token bounds:
        // in "학교에서 공부", the range 2..6 yields 0..7.
        var picked = tokens.Where(t => t.End > start && t.Start < end).ToList();
        if (picked.Count == 0)
            return new SegmentSelection(
                Text: text.Substring(start, end - start),
                Start: start,
                End: end,
                TokensInside: Array.Empty<SegmentToken>());

        var span0 = picked.Min(t => t.Start);
        var span1 = picked.Max(t => t.End);
        return new SegmentSelection(
            Text: text.Substring(span0, span1 - span0),
            Start: span0,
            End: span1,
            TokensInside: picked);
    }

    // 超保守正規化：不碰文法化，只處理「少數高頻、不易誤傷」的結尾
    private static string NormalizeKoreanWord(string word)
    {
        if (string.IsNullOrWhiteSpace(word)) return word;

        // 常見連接詞尾（保守）
        var suffixes = new[] {
                "은","는","이","가","을","를","에","에서","와","과","도","로","만"
            };
        // Only the first matching suffix is removed, and at least two characters must remain, so
        // "학교에서" becomes "학교" while "책은" stays whole.
        foreach (var suf in suffixes.OrderByDescending(x => x.Length))
        {
            // 不要把太短字串切爛：至少剩下 2 個字元
            if (word.Length > suf.Length + 1 && word.EndsWith(suf, StringComparison.Ordinal))
            {
                return word[..^suf.Length];
            }
        }

        return word;
    }
}
