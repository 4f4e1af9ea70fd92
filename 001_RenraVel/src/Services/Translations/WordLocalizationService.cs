/*
 * Builds translated views of Word rows by turning each word's Lemma, Definition and Example into
 * TranslationRequest entries tagged "Word" and sending them in one batch to the AI translator
 * service. Each method dedupes the incoming ids, loads the words from the word repository, builds
 * the requests, and reads answers from the returned map, which is keyed by the request itself. The
 * methods differ in what they do with that map: substitute the original text for missing entries,
 * only count the entries, or leave missing keys out.
 */
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Interfaces;
using RenraVel.Services.LocalRepositories;
using RenraVel.Services.Translators;

namespace RenraVel.Services.Translations;

public sealed class WordLocalizationService
{
    private readonly IWordRepository _repo;
    private readonly IAITranslatorService _ts;

    public WordLocalizationService(IWordRepository repo, IAITranslatorService ts)
    {
        _repo = repo;
        _ts = ts;
    }

    /// <summary>
    /// Lấy danh sách Word theo Ids và (nếu cần) tạo/lấy bản dịch theo sourceLang/transLang.
    /// - Lemma: luôn trả EN gốc (KHÔNG dịch).
    /// - Definition/Example: nếu transLang != sourceLang (vd: native -> "vi") thì kiểm tra bản dịch:
    ///     + Nếu đã có -> trả bản dịch.
    ///     + Nếu chưa có -> tạo mới bằng IAITranslatorService và trả bản dịch.
    ///     + Nếu transLang == sourceLang -> trả nguyên văn.
    /// Ràng buộc: KHÔNG thêm/xóa/sửa Word.
    /// </summary>
    public async Task<IReadOnlyList<LocalizedWordDto>> GetWordsLocalizedAsync(
        IEnumerable<string> wordIds, string sourceLang, string transLang, CancellationToken ct = default)
    {
        // Distinct stops repeated input ids from producing duplicate (WordId, field) requests,
        // which would break the ToDictionary call below.
        var ids = wordIds.Distinct().ToArray();

        // Lấy Word chính
        var targetWords = await _repo.GetListByIdsAsync(ids, ct);

        // Each word yields three requests, so two words give six in one batch; null fields are
        // sent as empty strings.
        var reqs = new List<TranslationRequest>();
        foreach (var w in targetWords)
        {
            reqs.Add(new TranslationRequest("Word", w.WordId, "Lemma", sourceLang, transLang, w.Lemma ?? "", false,null));
            reqs.Add(new TranslationRequest("Word", w.WordId, "Definition", sourceLang, transLang, w.Definition ?? "", false,null));
            reqs.Add(new TranslationRequest("Word", w.WordId, "Example", sourceLang, transLang, w.Example ?? "", false,null));
        }

        var map = await _ts.GetOrTranslateBatchAsync(null,reqs, ct);

        // ToDictionary throws if two requests share a (WordId, field) pair, which happens if the
        // repository returns the same WordId twice.
        var reqIndex = reqs.ToDictionary(r => (r.SourceUid, r.SourceField)); // để lookup nhanh

        // Looks up the indexed request in the map and falls back to the original text when the
        // translator left it out. Lemma reaches this only when the word's Lemma is null, and then
        // falls back to an empty string. A non-null Lemma is returned untranslated even though its
        // request was still sent.
        string GetOrFallback(string id, string field, string fallback)
            => map.TryGetValue(reqIndex[(id, field)], out var s) ? s : fallback;

        // Gộp ra DTO
        return targetWords.Select(w => new LocalizedWordDto(
            WordId: w.WordId,
            Lemma: w.Lemma ?? GetOrFallback(w.WordId, "Lemma", w.Lemma ?? ""),
            Definition: GetOrFallback(w.WordId, "Definition", w.Definition ?? ""),
            Example: GetOrFallback(w.WordId, "Example", w.Example ?? "")
        )).ToList();
    }

    /// <summary>
    /// Làm nóng (pre-warm) cache dịch cho các Word ở languages đích.
    /// </summary>
    public async Task<int> PrewarmWordTranslationsAsync(
        IEnumerable<string> wordIds,
        string sourceLang,
        string transLang,
        params string[] fields)
    {       
        // fields picks which of "Lemma", "Definition" and "Example" get requests, matched by exact
        // string; unknown names are ignored. With fields "Definition" and "Example", three words
        // give six requests; an empty fields list sends an empty batch.
        var ids = wordIds.Distinct().ToArray();
        var words = await _repo.GetListByIdsAsync(ids);

        var reqs = new List<TranslationRequest>();
        foreach (var w in words)
        {
            if (fields.Contains("Lemma"))
                reqs.Add(new TranslationRequest("Word", w.WordId, "Lemma", sourceLang, transLang, w.Lemma ?? "", false, null));

            if (fields.Contains("Definition"))
                reqs.Add(new TranslationRequest("Word", w.WordId, "Definition", sourceLang, transLang, w.Definition ?? "", false,null));

            if (fields.Contains("Example"))
                reqs.Add(new TranslationRequest("Word", w.WordId, "Example", sourceLang, transLang, w.Example ?? "", false,null));
        }

        var results = await _ts.GetOrTranslateBatchAsync(null,reqs);
        // The count is the size of the returned map, not the number of requests sent.
        return results.Count;
    }

   
    /// <summary>
    /// Returns translations keyed by (WordId, field) for the requested fields only. Requests the
    /// translator did not answer are left out rather than filled with the original text.
    /// </summary>
    public async Task<Dictionary<(string WordId, string Field), string>> GetWordTranslationsAsync(
        IEnumerable<string> wordIds,
        string sourceLang,
        string transLang,
        params string[] fields)
    {
        var ids = wordIds.Distinct().ToArray();
        var words = await _repo.GetListByIdsAsync(ids);

        var reqs = new List<TranslationRequest>();
        foreach (var w in words)
        {
            if (fields.Contains("Lemma"))
                reqs.Add(new TranslationRequest("Word", w.WordId, "Lemma", sourceLang, transLang, w.Lemma ?? "", false,null));
            if (fields.Contains("Definition"))
                reqs.Add(new TranslationRequest("Word", w.WordId, "Definition", sourceLang, transLang, w.Definition ?? "", false,null));
            if (fields.Contains("Example"))
                reqs.Add(new TranslationRequest("Word", w.WordId, "Example", sourceLang, transLang, w.Example ?? "", false,null));
        }

        var map = await _ts.GetOrTranslateBatchAsync(null,reqs);

        var reqIndex = reqs.ToDictionary(r => (r.SourceUid, r.SourceField));
        var result = new Dictionary<(string, string), string>(reqs.Count);

        foreach (var key in reqIndex.Keys)
        {
            var req = reqIndex[key];
            if (map.TryGetValue(req, out var translated))
            {
                result[(key.SourceUid, key.SourceField)] = translated;
            }
        }

        return result;
    }

}
