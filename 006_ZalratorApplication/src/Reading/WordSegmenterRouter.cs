/*
 * Sends each segmenter call to a per-language implementation chosen by the normalized language
 * code, creating each one on first use and caching it under a lock.
 */
namespace Zalrator.Application.Reading;

using System.Collections.Generic;
using Zalrator.Application.Helpers;
using Zalrator.Contracts.Shared;

public sealed class WordSegmenterRouter : IWordSegmenter
{
    private readonly Dictionary<string, IWordSegmenter> _cache = new();
    private readonly object _lock = new();

    public IReadOnlyList<SegmentToken> Tokenize(string langTarget, string text, SegmentOptions? options = null)
        => Get(langTarget).Tokenize(langTarget, text, options);

    public SegmentSelection ResolveAt(string langTarget, string text, int caretIndex, SegmentOptions? options = null)
        => Get(langTarget).ResolveAt(langTarget, text, caretIndex, options);

    public SegmentSelection ResolveRange(string langTarget, string text, int start, int end, SegmentOptions? options = null)
        => Get(langTarget).ResolveRange(langTarget, text, start, end, options);

    private IWordSegmenter Get(string langTarget)
    {
        // Normalizing lets variants share one entry: "ja-JP" and "ja" both map to "ja", a code
        // starting with "zh" maps to "zh-tw" or "zh-cn", and null maps to "en".
        var lang = LangHelper.NormalizeLang(langTarget);
        // The segmenter is used after the lock is released, so one cached instance can serve
        // several threads at once.
        lock (_lock)
        {
            if (_cache.TryGetValue(lang, out var segmenter))
                return segmenter;

            segmenter = lang switch
            {
                "ja" => new JapaneseWordSegmenter(),
                "ko" => new KoreanWordMeCabSegmenter(),
                "zh" or "zh-tw" or "zh-cn" => new ChineseWordSegmenter(),
                _ => new WordSegmenter()   // fallback（Lucene）
            };

            _cache[lang] = segmenter;
            return segmenter;
        }
    }
}
