/*
 * Splits raw lesson text or caller-supplied items into a target-sentence array and, when a
 * translator provider is given, produces two parallel translations. The first translates plain
 * text directly; the second passes each line through ToChunkTemp, translates it, then applies
 * ToChunkSlash to the result. The raw-text article and dialog paths split input differently. The
 * item-based entry points share one core method. Every path awaits two TranslateBatchAsync calls
 * in turn with the same lesson id, languages and token. Without a provider, both translation slots
 * come back null and no translation happens.
 */
using Zalrator.Data.Extensions;
using RenraVel.Services.Translators;

namespace RenraVel.Helpers;

public static class LessonImportHelper
{
    public static async Task<(string[] target, string[]? firstTranslate, string[]? retranslate)>
    PrepareArticleAsync(string lessonUid, string rawText,
        ITranslatorProvider? provider = null,
        string? transLang = null,
        string? sourceLang = null,
        CancellationToken ct = default)
    {
        var target = rawText.SplitIntoSentences();

        if (provider is null)
            return (target, null, null);

        // Full-width slash characters are removed so the direct translation sees unbroken
        // sentences.
        var cleanBatch = target.Select(s => s.Replace("／", "")).ToArray();
        var nativeOut = await provider.TranslateBatchAsync(lessonUid, cleanBatch, transLang, sourceLang, ct: ct);

        var tempBatch = target.Select(s => s.ToChunkTemp()).ToArray();
        var niceOut = (await provider.TranslateBatchAsync(lessonUid, tempBatch, transLang, sourceLang, ct: ct))
            .Select(c => c.ToChunkSlash())
            .ToArray();

        // The result is copied into an array to fit the tuple's string[] slot.
        return (target, nativeOut.ToArray(), niceOut);
    }

    public static async Task<(string[] target, string[]? firstTranslate, string[]? retranslate)>
    PrepareDialogAsync(string lessonUid, string rawText,
        ITranslatorProvider? provider = null,
        string? transLang = null,
        string? sourceLang = null,
        CancellationToken ct = default)
    {
        const char delimiter = ':';
        // The same ':' is used to split lines here and to cut off the speaker below.
        var dialogLines = rawText.SplitIntoDialog(delimiter.ToString());

        var parsed = dialogLines
            .Select(line =>
            {
                // Only the first colon separates the speaker, so "Ann: Hi: there" gives speaker
                // "Ann" and text "Hi: there". A line without a colon keeps an empty speaker and
                // its untrimmed text.
                int idx = line.IndexOf(delimiter);
                return idx >= 0
                    ? (speaker: line[..idx].Trim(), text: line[(idx + 1)..].Trim())
                    : (speaker: "", text: line);
            })
            .ToList();

        // The target keeps the original lines with their speakers; only the translations have the
        // speaker removed first.
        if (provider is null)
            return (dialogLines, null, null);

        var cleanTexts = parsed.Select(p => p.text.ToChunkPlain()).ToArray();
        var nativeOut = await provider.TranslateBatchAsync(lessonUid, cleanTexts, transLang, sourceLang, ct: ct);

        var tempTexts = parsed.Select(p => p.text.ToChunkTemp()).ToArray();
        var niceOut = (await provider.TranslateBatchAsync(lessonUid, tempTexts, transLang, sourceLang, ct: ct))
            .Select(c => c.ToChunkSlash())
            .ToArray();

        // The speaker is put back in front of each translation. Zip stops at the shorter sequence,
        // so a provider that returns fewer lines gives shorter arrays.
        var firstTranslate = parsed.Zip(nativeOut, (p, t) => string.IsNullOrEmpty(p.speaker) ? t : $"{p.speaker}: {t}").ToArray();
        var retranslate = parsed.Zip(niceOut, (p, t) => string.IsNullOrEmpty(p.speaker) ? t : $"{p.speaker}: {t}").ToArray();

        return (dialogLines, firstTranslate, retranslate);
    }

    public static Task<(string[] target, string[]? firstTranslate, string[]? retranslate)>
    PrepareArticleFromItemsAsync<T>(
        string lessonUid,
        IEnumerable<T> items,
        Func<T, string> getTargetChunks,
        ITranslatorProvider? provider,
        string? transLang,
        string? sourceLang,
        CancellationToken ct = default)
        => PrepareFromItemsCoreAsync(lessonUid, items, getTargetChunks, null, false, provider, transLang, sourceLang, ct);

    public static Task<(string[] target, string[]? firstTranslate, string[]? retranslate)>
    PrepareDialogFromItemsAsync<T>(
        string lessonUid,
        IEnumerable<T> items,
        Func<T, string> getTargetChunks,
        Func<T, string>? getSpeaker,
        ITranslatorProvider? provider,
        string? transLang,
        string? sourceLang,
        CancellationToken ct = default)
        => PrepareFromItemsCoreAsync(lessonUid, items, getTargetChunks, getSpeaker, true, provider, transLang, sourceLang, ct);

    private static async Task<(string[] target, string[]? firstTranslate, string[]? retranslate)>
    PrepareFromItemsCoreAsync<T>(
        string lessonUid,
        IEnumerable<T> items,
        Func<T, string> getTargetChunks,
        Func<T, string>? getSpeaker,
        bool withSpeaker,
        ITranslatorProvider? provider,
        string? transLang,
        string? sourceLang,
        CancellationToken ct)
    {
        // getTargetChunks runs once per item, so the target order follows the enumeration order of
        // items.
        var target = items.Select(getTargetChunks).ToArray();

        if (provider is null)
            return (target, null, null);

        var cleanBatch = target.Select(t => t.ToChunkPlain()).ToArray();
        var nativeOut = await provider.TranslateBatchAsync(lessonUid, cleanBatch, transLang, sourceLang, ct: ct);

        var tempBatch = target.Select(t => t.ToChunkTemp()).ToArray();
        var niceOut = (await provider.TranslateBatchAsync(lessonUid, tempBatch, transLang, sourceLang, ct: ct))
            .Select(c => c.ToChunkSlash())
            .ToArray();

        // Article imports stop here, with no speaker prefixes.
        if (!withSpeaker)
            return (target, nativeOut.ToArray(), niceOut);

        // With no speaker selector, every line gets a null speaker, so PrefixSpeaker leaves it
        // unchanged. Otherwise items is enumerated a second time.
        var speakers = getSpeaker is null
            ? target.Select(_ => (string?)null).ToArray()
            : items.Select(getSpeaker).ToArray();

        var firstWithSpeaker = nativeOut.Zip(speakers, (t, s) => PrefixSpeaker(s, t)).ToArray();
        var retranslateWithSpeaker = niceOut.Zip(speakers, (t, s) => PrefixSpeaker(s, t)).ToArray();

        return (target, firstWithSpeaker, retranslateWithSpeaker);
    }

    /// <summary>
    /// A speaker that is null, empty or whitespace adds no prefix. ("Bob", "Hi") gives "Bob: Hi".
    /// </summary>
    internal static string PrefixSpeaker(string? s, string text) => !string.IsNullOrWhiteSpace(s) ? $"{s}: {text}" : text;

    /// <summary>
    /// Speaker has a default implementation returning null, so implementers need only supply
    /// TargetChunks.
    /// </summary>
    public interface IChunkedLine
    {
        string TargetChunks { get; }
        string? Speaker => null;
    }
}
