/*
 * Loads grammar content in a source language through the repository or the topic and unit
 * services, turns each translatable field into a TranslationRequest, and sends the whole set to
 * the translator service in one batch call per method. Results are matched back to rows by entity
 * id and field name, and returned in the order the source rows arrived. Group text is looked up
 * with a composite key tuple from GetOrTranslateBatchByKeyAsync, while examples, topics and units
 * look up the original request object from GetOrTranslateBatchAsync. The methods share no mutable
 * state and can be called in any order.
 */
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using RenraVel.Services.Translators; // IAITranslatorService

namespace RenraVel.Services.Translations
{
    /// <summary>
    /// Translated fields of one grammar group; a field whose translation is not found in the batch
    /// result holds an empty string.
    /// </summary>
    public record LocalizedGrammarGroup(
        string GrammarGroupId,
        string TitleNative,
        string SummaryNative,
        string HtmlBodyNative);

    public record LocalizedGrammarTopic(
        string TopicId,
        string TitleNative);
    public record LocalizedGrammarUnit(
        string UnitId,
        string TitleNative,
        string GrammarNative); 
    public sealed class GrammarLocalizationService 
    {
        private readonly IAITranslatorService _ts;
        private readonly IGrammarRepository _repo;
        private readonly IGrammarTopicService _topicService;
        private readonly IGrammarUnitService _unitService;

        public GrammarLocalizationService(IAITranslatorService ts,
           IGrammarRepository repo, 
           IGrammarTopicService topicService,
           IGrammarUnitService unitService)
        {
            _ts = ts;
            _repo = repo;
            _topicService = topicService;
            _unitService = unitService;
        }

        /// <summary>
        /// Each group row produces three requests, so three rows yield nine requests in a single
        /// batch call. Null source fields are sent as empty strings rather than skipped, which
        /// keeps the request count fixed per row.
        /// </summary>
        public async Task<IReadOnlyList<LocalizedGrammarGroup>> GetGroupsLocalizedAsync(
            IEnumerable<string> groupIds,
            string sourceLang,
            string transLang,
            CancellationToken ct = default)
        {
            // 1) 讀來源資料（Title/Summary/HtmlBody）
            List<(string Id, string Title, string Summary, string Md)> rows = await _repo.GetGroupsByIdsAsync(groupIds, sourceLang, ct);

            // 2) 組成批次翻譯請求
            var reqs = new List<TranslationRequest>();
            foreach (var r in rows)
            {
                reqs.Add(new TranslationRequest("GrammarGroup", r.Id, "Title", sourceLang, transLang, r.Title ?? "", false));
                reqs.Add(new TranslationRequest("GrammarGroup", r.Id, "Summary", sourceLang, transLang, r.Summary ?? "", false));
                // Only the body is flagged as HTML; title and summary are sent as plain text.
                reqs.Add(new TranslationRequest("GrammarGroup", r.Id, "HtmlBody", sourceLang, transLang, r.Md ?? "", IsHtml: true));
            }

            // 3) 批次翻譯（命中快取直接回）
            var translation = await _ts.GetOrTranslateBatchByKeyAsync(null, reqs, ct);

            // 4) 組合回傳 DTO
            var map = translation;

            // The lookup key repeats the table, id and field used in the request plus the target
            // language, with null in the last slot; a miss returns an empty string instead of the
            // source text.
            string Get(string id, string field)
                => map.TryGetValue(("GrammarGroup", id, field, transLang, null as string), out var v) ? v : "";

            var result = rows.Select(r => new LocalizedGrammarGroup(
                GrammarGroupId: r.Id,
                TitleNative: Get(r.Id, "Title"),
                SummaryNative: Get(r.Id, "Summary"),
                HtmlBodyNative: Get(r.Id, "HtmlBody")
            )).ToList();

            return result;
        }

        public async Task<IReadOnlyList<(string ExampleId, string SnippetNative, string NoteNative)>>
            GetExamplesLocalizedAsync(IEnumerable<string> exampleIds,
                                      string sourceLang,
                                      string transLang,
                                      CancellationToken ct = default)
        {
            // Example rows are read without a language argument; sourceLang is only passed on
            // inside the requests.
            List<(string ExampleId, string Snippet, string Note)> rows = await _repo.GetExamplesByIdsAsync(exampleIds, ct);

            var reqs = new List<TranslationRequest>();
            foreach (var e in rows)
            {
                reqs.Add(new TranslationRequest("GrammarExample", e.ExampleId, "Snippet", sourceLang, transLang, e.Snippet ?? "", IsHtml: true));
                reqs.Add(new TranslationRequest("GrammarExample", e.ExampleId, "Note", sourceLang, transLang, e.Note ?? "", false));
            }

            var map = await _ts.GetOrTranslateBatchAsync(null, reqs, ct);
            // Keyed by (id, field), so a duplicate example id in the rows makes ToDictionary
            // throw. Every request must also have an entry in the translator's map, since the
            // indexers below throw KeyNotFoundException on a missing entry.
            var idx = reqs.ToDictionary(r => (r.SourceUid, r.SourceField));

            var result = rows.Select(e => (
                ExampleId: e.ExampleId,
                SnippetNative: map[(idx[(e.ExampleId, "Snippet")])],
                NoteNative: map[(idx[(e.ExampleId, "Note")])]
            )).ToList();

            return result;
        }

        public async Task<IReadOnlyList<LocalizedGrammarTopic>> GetTopicsLocalizedAsync(string sourceLang, string transLang,
                CancellationToken ct = default)
        {
            var topicIds = await _topicService.GetListAsync(sourceLang, ct);

            // 2) Build requests: only TopicTitle needs translation
            var reqs = topicIds.Select(t =>
                new TranslationRequest(
                    SourceTable: "GrammarTopic",
                    SourceUid: t.TopicId,
                    SourceField: "TopicTitle",
                    SourceLang: sourceLang,
                    TransLang: transLang,
                    SourceValue: t.TopicTitle ?? "",
                    IsHtml: false
                )
            ).ToList();

            // 3) Batch translate via IAITranslatorService (checks local cache first)
            var map = await _ts.GetOrTranslateBatchAsync(null, reqs, ct);

            // 5) Compose DTO for UI: pairs of (source, native)
            var idx = reqs.ToDictionary(r => r.SourceUid);
            // Topic ids must be unique; a repeat makes the ToDictionary call above throw before
            // this projection runs.
            var result = topicIds.Select(t =>
            {
                var r = idx[t.TopicId];
                // Unlike groups, a missing translation falls back to the source title, so the UI
                // still shows text when a topic is absent from the map.
                var native = map.TryGetValue(r, out var v) ? v : (t.TopicTitle ?? "");
                return new LocalizedGrammarTopic(
                    TopicId: t.TopicId,
                    TitleNative: native
                );
            }).ToList();

            return result;
        } 
        /// <summary>
        /// Same one-request-per-title pattern as topics; units with duplicate UnitID values make
        /// the id index throw.
        /// </summary>
        public async Task<IReadOnlyList<LocalizedGrammarUnit>> GetUnitsLocalizedAsync(
           string sourceLang,  string transLang,
           CancellationToken ct = default)
        {
           // 1) 讀來源文法單元（只要 UnitID, UnitTitle）
           var unitIds = await _unitService.GetListAsync(sourceLang, "", ct);

            //// 2) 組翻譯請求（只翻譯 UnitTitle）
            var reqs = unitIds.Select(u =>
                new TranslationRequest(
                    SourceTable: "GrammarUnit",
                    SourceUid: u.UnitID,
                    SourceField: "UnitTitle",
                    SourceLang: sourceLang,
                    TransLang: transLang,
                    SourceValue: u.UnitTitle ?? "",
                    IsHtml: false
                )
            ).ToList();

            // 3) 批次翻譯（命中快取則直接回）
            var map = await _ts.GetOrTranslateBatchAsync(null, reqs, ct);

            //// 4) 組合回傳，順序沿用 unitIds
            var idx = reqs.ToDictionary(r => r.SourceUid);
            // Unit order follows the service list. Each unit has one request, for its title; the
            // grammar text is not sent for translation and is returned as it is.
            var result = unitIds.Select(u =>
            {
                var r = idx[u.UnitID];
                // Fallback example: if the map has no entry for unit U1 titled "Past tense",
                // TitleNative is "Past tense" itself.
                var titleNative = map.TryGetValue(r, out var v1) ? v1 : (u.UnitTitle ?? "");
                var grammarNative = u.Grammar ?? "";
                return new LocalizedGrammarUnit(
                    UnitId: u.UnitID,
                    TitleNative: titleNative,
                    GrammarNative: grammarNative
                );
            }).ToList();

            return result;
        }
    }
}
