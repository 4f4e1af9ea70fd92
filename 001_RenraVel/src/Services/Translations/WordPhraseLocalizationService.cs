/*
 * Produces English-and-translated pairs for WordPhrase rows by sending one "PhraseText"
 * TranslationRequest per phrase to the AI translator in a single batch. Each answer is matched
 * back to its phrase through its request. The prewarm method sends the same requests and reports
 * only how many entries came back.
 */
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Interfaces;
using RenraVel.Services.LocalRepositories;
using RenraVel.Services.Translators;
using System;
using System.Collections.Generic;

namespace RenraVel.Services.Translations;

/// <summary>
/// phraseTextNative holds the translation when one came back and otherwise repeats the English
/// text.
/// </summary>
public record LocalizedWordPhraseDto(string WordPhraseId, string phraseTextEn,
    string phraseTextNative);


public sealed class WordPhraseLocalizationService
{
    private readonly IWordPhraseRepository _repo;
    private readonly IAITranslatorService _ts;

    public WordPhraseLocalizationService(IWordPhraseRepository repo, IAITranslatorService ts)
    {
        _repo = repo;
        _ts = ts;
    }

    public async Task<IReadOnlyList<LocalizedWordPhraseDto>> GetPhrasesLocalizedAsync(
       IEnumerable<string> phraseIds, string sourceLang, string transLang, CancellationToken ct = default)
    {
        var ids = phraseIds.Distinct().ToArray();

        // 1) Lấy phrase
        var targetPhrases = await _repo.GetListByIdsAsync(ids);

        // 2) Tạo TranslationRequest cho PhraseText
        var reqs = targetPhrases.Select(p =>
            new TranslationRequest("WordPhrase", p.PhraseId, "PhraseText", sourceLang, transLang, p.PhraseText ?? "",false,null)
        ).ToList();

        // 3) Gọi batch (nghiêm ngặt, không partial)
        var map = await _ts.GetOrTranslateBatchAsync(null, reqs, ct);

        // 4) reqIndex để lookup bản dịch theo Uid (key = UID, value = TranslationRequest)
        var reqIndex = reqs.ToDictionary(r => r.SourceUid);

        // 5) Trả DTO
        return targetPhrases.Select(p =>
        {
            // This lookup cannot miss, because reqs was built from the same targetPhrases.
            // ToDictionary above throws if the repository returns one PhraseId twice.
            var req = reqIndex[p.PhraseId];                       // lấy đúng request theo Uid
            // With no map entry the native text is the original phrase, and a null PhraseText
            // yields empty strings on both sides.
            var viText = map.TryGetValue(req, out var s) ? s      // dùng key = req (request)
                                                         : p.PhraseText ?? "";
            return new LocalizedWordPhraseDto(p.PhraseId, p.PhraseText ?? "", viText);
        }).ToList();
    }

    public async Task<int> PrewarmWordPhraseAsync(
        IEnumerable<string> phraseIds,
        string sourceLang,
        string transLang,
        CancellationToken ct = default)
    {
        var ids = phraseIds.Distinct().ToArray();
        var phrases = await _repo.GetListByIdsAsync(ids);

        var reqs = phrases.Select(p => new TranslationRequest(
            "WordPhrase", p.PhraseId, "PhraseText",
            sourceLang, transLang, p.PhraseText ?? "", false, null
        )).ToList();

        var results = await _ts.GetOrTranslateBatchAsync(null, reqs, ct);
        // This is the size of the returned map, not the number of phrases requested.
        return results.Count;
    }
}
