/*
 * Tokenizes text with Lucene.NET's StandardTokenizer and maps its token types onto
 * SegmentTokenKind, giving word and number tokens a lowercase lexeme key. Afterwards,
 * SegmentOptions can have adjacent tokens that are split only by an apostrophe or hyphen joined
 * into one token. ResolveAt and ResolveRange re-run Tokenize on each call and select tokens by
 * character offset. When no token covers the caret, ResolveAt searches outward for the nearest one
 * within a bounded radius.
 */
namespace Zalrator.Application.Reading;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Zalrator.Contracts.Shared;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Analysis.TokenAttributes;
using Lucene.Net.Util;
using Zalrator.Application.Helpers;

public sealed class WordSegmenter : IWordSegmenter
{
    private static readonly LuceneVersion LVER = LuceneVersion.LUCENE_48;

    public WordSegmenter()
    {
    }

    public IReadOnlyList<SegmentToken> Tokenize(string langTarget, string text, SegmentOptions? options = null)
    {
        // (Lucene.NET 路徑，原實作保留)
        options ??= new SegmentOptions();

        if (string.IsNullOrEmpty(text))
            return Array.Empty<SegmentToken>();

        var results = new List<SegmentToken>();

        using var reader = new StringReader(text);
        using Tokenizer tokenizer = new StandardTokenizer(LVER, reader);

        // Lucene reuses these attribute objects, and each IncrementToken overwrites them with the
        // current token's text, offsets and type.
        ICharTermAttribute termAttr = tokenizer.AddAttribute<ICharTermAttribute>();
        IOffsetAttribute offsetAttr = tokenizer.AddAttribute<IOffsetAttribute>();
        ITypeAttribute typeAttr = tokenizer.AddAttribute<ITypeAttribute>();

        // Lucene's TokenStream contract requires Reset before the first IncrementToken, and the
        // tokenizer throws otherwise.
        tokenizer.Reset();
        while (tokenizer.IncrementToken())
        {
            string surface = termAttr.ToString();
            int s = offsetAttr.StartOffset;
            int e = offsetAttr.EndOffset;

            var kind = MapKind(typeAttr.Type);
            if (!options.KeepPunctuationTokens && kind == SegmentTokenKind.Punctuation)
                continue;

            // EN 這條路不做 lemmatize/normalize（你說沒差）
            // 先做一個最小 key：英文小寫（讓「same line/same key」能成立）
            string? lexemeKey = null;
            // Only Word and Number tokens get a key, so "Hello" with "en-US" gives "en:hello",
            // while Other tokens keep a null key.
            if (kind == SegmentTokenKind.Word || kind == SegmentTokenKind.Number)
            {
                var mini = surface; // EN 保守：不動詞形
                lexemeKey = LexemeHelper.MakeLexemeKey(langTarget, mini, null, surface);
            }

            results.Add(new SegmentToken(
                Text: surface,
                Start: s,
                End: e,
                Kind: kind,
                Lemma: null,
                DictionaryForm: surface,
                LexemeKey: lexemeKey));
        }
        // End completes the TokenStream contract after the last token, before the using
        // declarations dispose the tokenizer.
        tokenizer.End();

        // EN：需要的話處理 don't / word-cleaner 這種黏接（保留原實作）
        return MergeByJoinChar(langTarget, text, results, options);
    }

    public SegmentSelection ResolveAt(string langTarget, string text, int caretIndex, SegmentOptions? options = null)
    {
        options ??= new SegmentOptions();
        var tokens = Tokenize(langTarget, text, options);
        if (tokens.Count == 0)
            return new SegmentSelection("", 0, 0, Array.Empty<SegmentToken>());

        // The clamp runs after Tokenize and allows text.Length, which matches no token because
        // token ends are exclusive.
        caretIndex = Math.Clamp(caretIndex, 0, text.Length);

        var hit = tokens.FirstOrDefault(x => x.Start <= caretIndex && caretIndex < x.End);
        if (hit is not null)
            return new SegmentSelection(
                Text: text.Substring(hit.Start, hit.End - hit.Start),
                Start: hit.Start,
                End: hit.End,
                TokensInside: new[] { hit });

        // nearest search
        for (int d = 1; d <= options.NearestSearchRadius; d++)
        {
            // Each distance checks the left position before the right, so the left token wins a
            // tie. In "hi, you", a caret at 3 finds nothing, then at d=1 the left index 2 (the
            // comma) misses and the right index 4 hits "you".
            int left = caretIndex - d;
            int right = caretIndex + d;

            if (left >= 0)
            {
                hit = tokens.FirstOrDefault(x => x.Start <= left && left < x.End);
                if (hit is not null)
                    return new SegmentSelection(
                        Text: text.Substring(hit.Start, hit.End - hit.Start),
                        Start: hit.Start,
                        End: hit.End,
                        TokensInside: new[] { hit });
            }

            if (right < text.Length)
            {
                hit = tokens.FirstOrDefault(x => x.Start <= right && right < x.End);
                if (hit is not null)
                    return new SegmentSelection(
                        Text: text.Substring(hit.Start, hit.End - hit.Start),
                        Start: hit.Start,
                        End: hit.End,
                        TokensInside: new[] { hit });
            }
        }

        // If no token lies within NearestSearchRadius, the result is an empty selection at the
        // clamped caret.
        return new SegmentSelection("", caretIndex, caretIndex, Array.Empty<SegmentToken>());
    }

    public SegmentSelection ResolveRange(string langTarget, string text, int start, int end, SegmentOptions? options = null)
    {
        options ??= new SegmentOptions();

        // guard
        start = Math.Clamp(start, 0, text.Length);
        end = Math.Clamp(end, 0, text.Length);
        if (end < start) (start, end) = (end, start);

        var tokens = Tokenize(langTarget, text, options);
        if (tokens.Count == 0)
            return new SegmentSelection("", start, end, Array.Empty<SegmentToken>());

        // Any token that crosses the range is picked and the span widens to full token bounds, so
        // the range 1..5 over "hi, you" yields "hi, you" from 0 to 7.
        var picked = tokens.Where(t => t.End > start && t.Start < end).ToList();
        if (picked.Count == 0)
            return new SegmentSelection(text.Substring(start, end - start), start, end, Array.Empty<SegmentToken>());

        int spanStart = picked.Min(t => t.Start);
        int spanEnd = picked.Max(t => t.End);

        return new SegmentSelection(
            Text: text.Substring(spanStart, spanEnd - spanStart),
            Start: spanStart,
            End: spanEnd,
            TokensInside: picked);
    }

    private static SegmentTokenKind MapKind(string luceneType)
    {
        // Lucene.NET 4.8.0: StandardTokenizer 常見 type 名稱會長這樣（<...>）
        // 為了避免常數名稱不同造成編譯問題，我們先 normalize 成字串比對
        var t = luceneType.Trim('<', '>');

        // Every type other than these three becomes Other, which later gets no lexeme key.
        return t switch
        {
            "ALPHANUM" => SegmentTokenKind.Word,
            "NUM" => SegmentTokenKind.Number,
            "SOUTHEAST_ASIAN" => SegmentTokenKind.Word, // 注意：Standard 會把 CJK 也歸這裡（你原本會用 Jieba/MeCab 覆蓋）
            _ => SegmentTokenKind.Other
        };
    }

    private static List<SegmentToken> MergeByJoinChar(
        string langTarget,
        string text,
        List<SegmentToken> tokens,
        SegmentOptions opt)
    {
        // Merging happens only when at least one join option is set and there are two or more
        // tokens.
        if (!opt.KeepApostropheInside && !opt.TreatHyphenAsWordChar)
            return tokens;

        if (tokens.Count <= 1)
            return tokens;

        var merged = new List<SegmentToken>();
        int i = 0;
        while (i < tokens.Count)
        {
            var cur = tokens[i];

            if (i + 1 < tokens.Count)
            {
                var next = tokens[i + 1];

                // Tokens merge only when exactly one character separates them and that character
                // is an apostrophe with KeepApostropheInside or a hyphen with
                // TreatHyphenAsWordChar. For "well-known", the tokens "well"[0,4) and
                // "known"[5,10) are split by text[4] '-', so they become one Word token
                // "well-known"[0,10) keyed "en:well-known".
                if (next.Start == cur.End + 1)
                {
                    var joinChar = text[cur.End];
                    bool shouldMerge =
                        (opt.KeepApostropheInside && joinChar == '\'') ||
                        (opt.TreatHyphenAsWordChar && joinChar == '-');

                    if (shouldMerge)
                    {
                        int ms = cur.Start;
                        int me = next.End;

                        var s = text.Substring(ms, me - ms);
                        var lexemeKey = LexemeHelper.MakeLexemeKey(langTarget, s, null, s);

                        merged.Add(new SegmentToken(
                            Text: s,
                            Start: ms,
                            End: me,
                            Kind: SegmentTokenKind.Word,
                            Lemma: null,
                            DictionaryForm: s,
                            LexemeKey: lexemeKey));

                        // Both tokens are consumed, so only pairs merge: "a-b-c" yields "a-b" and
                        // "c".
                        i += 2;
                        continue;
                    }
                }
            }

            merged.Add(cur);
            i += 1;
        }

        return merged;
    }
}
