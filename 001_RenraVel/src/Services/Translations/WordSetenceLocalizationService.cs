/*
 * Pairs each WordSentence text with its translation by sending one "Sentence" TranslationRequest
 * per sentence, keyed by SentenceUid, in a single batch to the AI translator. Answers are matched
 * back through the requests. Rows are loaded with the repository's Uid lookup. The prewarm method
 * sends the same batch and returns only how many entries the translator gave back.
 */
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Interfaces;
using RenraVel.Services.LocalRepositories;
using RenraVel.Services.Translators;
using System;
using System.Collections.Generic;

namespace RenraVel.Services.Translations;
/// <summary>
/// sentenceNative carries the translated sentence, or the original text when the translator
/// returned nothing for it.
/// </summary>
public record LocalizedWordSentenceDto(string WordSentenceId, string sentenceEn,
    string sentenceNative);


public sealed class WordSentenceLocalizationService
{
    private readonly IWordSentenceRepository _repo;
    private readonly IAITranslatorService _ts;

    public WordSentenceLocalizationService(IWordSentenceRepository repo, IAITranslatorService ts)
    {
        _repo = repo;
        _ts = ts;
    }

    public async Task<IReadOnlyList<LocalizedWordSentenceDto>> GetSentencesLocalizedAsync(
        IEnumerable<string> sentenceIds, string sourceLang, string transLang, CancellationToken ct = default)
    {
        var ids = sentenceIds.Distinct().ToArray();

        // 1) Lấy sentence
        var targetSentences = await _repo.GetListByUidsAsync(ids);

        // 2) Tạo TranslationRequest cho Sentence
        var reqs = targetSentences.Select(p =>
            new TranslationRequest("WordSentence", p.SentenceUid, "Sentence", sourceLang, transLang, p.Sentence ?? "", false, null)
        ).ToList();

        // 3) Gọi batch (nghiêm ngặt, không partial)
        var map = await _ts.GetOrTranslateBatchAsync(null, reqs, ct);

        // 4) reqIndex để lookup bản dịch theo Uid (key = UID, value = TranslationRequest)
        var reqIndex = reqs.ToDictionary(r => r.SourceUid);

        // 5) Trả DTO
        return targetSentences.Select(p =>
        {
            // This lookup cannot miss, because reqs came from the same targetSentences.
            // ToDictionary above throws if one SentenceUid is loaded twice.
            var req = reqIndex[p.SentenceUid];                       // lấy đúng request theo Uid
            // With no map entry the native text is the original sentence, and a null Sentence
            // yields empty strings on both sides.
            var viText = map.TryGetValue(req, out var s) ? s      // dùng key = req (request)
                                                         : p.Sentence ?? "";
            return new LocalizedWordSentenceDto(p.SentenceUid, p.Sentence ?? "", viText);
        }).ToList();
    }

    public async Task<int> PrewarmWordSentenceAsync(
        IEnumerable<string> sentenceIds,
        string sourceLang,
        string transLang,
        CancellationToken ct = default)
    {
        var ids = sentenceIds.Distinct().ToArray();
        var sentences = await _repo.GetListByUidsAsync(ids);

        var reqs = sentences.Select(p => new TranslationRequest(
            "WordSentence", p.SentenceUid, "Sentence",
            sourceLang, transLang, p.Sentence ?? "", false, null
        )).ToList();

        var results = await _ts.GetOrTranslateBatchAsync(null, reqs, ct);
        // This is the size of the returned map rather than the number of requests sent.
        return results.Count;
    }
}
