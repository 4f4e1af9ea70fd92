/*
 * Builds batches of translation requests for learning content and quiz items and sends each batch
 * to the AI translator service in one call. LocalizationPrewarmService reads a PrewarmScope, loads
 * the records for each content kind it names, queues one request per translatable field, removes
 * duplicates and returns how many entries the translator returned. QuizLocalizationService loads
 * quiz questions and options, queues their stems, explanations, difficulties and option contents,
 * and either maps the translations back onto each row or, when prewarming, only counts them.
 * Option contents are left untranslated for questions whose direction is "T2N".
 */
using Zalrator.Domain.Interfaces;
using RenraVel.Helpers;
using RenraVel.Services.Translators;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zalrator.Contracts.Shared;


namespace RenraVel.Services.Translations;


/// <summary>
/// Each content kind is queued only when its id list in the scope is non-null and non-empty, or its
/// Include flag is set; null field values are sent as empty strings rather than skipped.
/// </summary>
public sealed class LocalizationPrewarmService : ILocalizationPrewarmService
{
    private readonly IAITranslatorService _ts;
    private readonly IWordRepository _wordRepo;
    private readonly IWordPhraseRepository _phraseRepo;
    private readonly IWordSentenceRepository _sentRepo;
    private readonly ILessonRepository _lessonRepo;
    private readonly ILessonItemRepository _itemRepo;
    private readonly IGrammarTopicService _topicService;
    private readonly IGrammarUnitService _unitService;
    private readonly IMasterDataRepository _master;

    public LocalizationPrewarmService(
     IAITranslatorService ts,
     IWordRepository wordRepo,
     IWordPhraseRepository phraseRepo,
     IWordSentenceRepository sentRepo,
     ILessonRepository lessonRepo,
     ILessonItemRepository itemRepo,
     IGrammarTopicService topicService,
     IGrammarUnitService unitService,
     IMasterDataRepository master)
    {
        _ts = ts; _wordRepo = wordRepo; _phraseRepo = phraseRepo; _sentRepo = sentRepo;
        _lessonRepo = lessonRepo; _itemRepo = itemRepo; _topicService = topicService;
        _unitService = unitService; _master = master;
    }

    /// <summary>
    /// Requests are gathered kind by kind into one list, and a single batch call then handles them
    /// all, so the returned number is the size of the translator's result, not the number of ids
    /// passed in.
    /// </summary>
    public async Task<int> PrewarmAsync(PrewarmScope s, CancellationToken ct = default)
    {
        var reqs = new List<TranslationRequest>();      

        // Words: translate lemma + definition + example
        if (s.WordIds?.Any() == true)
        {
            var words = await _wordRepo.GetListByIdsAsync(s.WordIds, ct);
            foreach (var w in words)
            {
                reqs.Add(new("Word", w.WordId, "Lemma", s.SourceLang, s.TransLang, w.Lemma ?? "", IsHtml: false));
                reqs.Add(new("Word", w.WordId, "Definition", s.SourceLang, s.TransLang, w.Definition ?? "", IsHtml: false));
                reqs.Add(new("Word", w.WordId, "Example", s.SourceLang, s.TransLang, w.Example ?? "", IsHtml: false));
            }
        }

        // Phrases
        if (s.PhraseIds?.Any() == true)
        {
            var phrases = await _phraseRepo.GetListByIdsAsync(s.PhraseIds, ct);
            foreach (var p in phrases)
                reqs.Add(new("WordPhrase", p.PhraseId, "PhraseText", s.SourceLang, s.TransLang, p.PhraseText ?? "", IsHtml: false));
        }

        // Sentences
        if (s.SentenceIds?.Any() == true)
        {
            var sents = await _sentRepo.GetListByUidsAsync(s.SentenceIds, ct);
            foreach (var s0 in sents)
                reqs.Add(new("WordSentence", s0.SentenceUid, "Sentence", s.SourceLang, s.TransLang, s0.Sentence ?? "", IsHtml: false));
        }

        //Lesson Titles
        if (s.LessonUids?.Any() == true)
        {
            var rows = await _lessonRepo.GetListByUidsAsync(s.LessonUids, ct);
            foreach (var (uid, title) in rows)
                reqs.Add(new("Lesson", uid, "LessonTitle", s.SourceLang, s.TransLang, title ?? "", IsHtml: false));
        }

        // Lesson Item Titles
        if (s.LessonItemUids?.Any() == true)
        {
            var rows = await _itemRepo.GetListByUidsAsync(s.LessonItemUids, ct);
            foreach (var (uid, target, type) in rows)
            {
                // A lesson item target yields one request for the whole joined sentence with a
                // null SourceKey, plus one per chunk keyed by its index; a target split into three
                // chunks gives four requests, with chunk keys "0", "1" and "2".
                var full = ChunkingHelper.JoinChunksAsSentence(target);
                reqs.Add(new("LessonItem", uid, "Target", s.SourceLang, s.TransLang, full, IsHtml: false, SourceKey: null));
                var parts = ChunkingHelper.SplitChunks(target);
                for (var i = 0; i < parts.Length; i++)
                {
                    reqs.Add(new("LessonItem", uid, "TargetChunks", s.SourceLang, s.TransLang, parts[i], IsHtml: false, SourceKey: i.ToString()));
                }
            }
        }

        // Topic Titles
        if(s.GrammarTopicIds?.Any() == true)
        {
            // GrammarTopicIds is only checked for presence: every topic returned for the source
            // language is queued, whatever ids the list holds.
            var topics = await _topicService.GetListAsync(s.SourceLang, ct);
            foreach(var x in topics)
                reqs.Add(new("GrammarTopic", x.TopicId, "TopicTitle", s.SourceLang, s.TransLang, x.TopicTitle ?? "", IsHtml: false));
        }
        
        // Unit Titles/Explanation
       if(s.GrammarUnitIds?.Any() == true)
        {
            // As with topics, GrammarUnitIds only switches this section on, and each returned unit
            // adds two requests.
            var units = await _unitService.GetListAsync(s.SourceLang,"", ct);
            foreach(var u in units)
            {
                reqs.Add(new("GrammarUnit",u.UnitID,"UnitTitle",s.SourceLang,s.TransLang, u.UnitTitle ?? "", IsHtml: false) );
                // The grammar explanation is flagged as HTML, while the unit title is sent as
                // plain text.
                reqs.Add(new("GrammarUnit",u.UnitID,"Grammar",s.SourceLang,s.TransLang, u.Grammar ?? "", IsHtml: true));
            }
        }

        // Master data lookups
        if (s.IncludeRoles)
        {
            // Role and category names are read from the "en" lookup, but their requests are
            // labelled with the scope's SourceLang.
            var roles = await _master.GetRolesByLangAsync("en", ct);
            foreach (var r in roles)
                reqs.Add(new("Role", r.RoleID, "RoleName", s.SourceLang, s.TransLang, r.RoleName ?? "", IsHtml: false));
        }
        if (s.IncludeCategories)
        {
            var cats = await _master.GetCategoriesByLangAsync("en", ct);
            foreach (var c in cats)
                reqs.Add(new("Category", c.CategoryID, "CategoryName", s.SourceLang, s.TransLang, c.CategoryName ?? "", IsHtml: false));
        }

        // Deduplicate
        reqs = [.. reqs.GroupBy(r => (r.SourceTable, r.SourceUid, r.SourceField, r.TransLang, r.SourceKey ?? ""))
                   .Select(g => g.First())];

        // Duplicates were collapsed just above on table, uid, field, target language and SourceKey
        // (null counted as ""), keeping the first. A word id listed twice therefore sends its
        // three fields once, and chunk requests stay distinct through their keys.
        var result = await _ts.GetOrTranslateBatchAsync(null, reqs, ct);
        return result.Count;
    }

}

/// <summary>
/// Questions and options come from the quiz repository, and each method sends one translator batch
/// per call.
/// </summary>
public sealed class QuizLocalizationService
{
    private readonly IQuizRepository _repo;
    private readonly IAITranslatorService _ts;

    public QuizLocalizationService(IQuizRepository repo, IAITranslatorService ts)
    { _repo = repo; _ts = ts; }

    /// <summary>
    /// Results keep the repository's row order and drop the Direction column. Each question adds
    /// two requests, or three when its difficulty is not blank. A blank difficulty comes back as ""
    /// with no lookup, and because nothing is deduplicated, question uids must be unique for the
    /// index below to build.
    /// </summary>
    public async Task<IReadOnlyList<(string QuestionUid, string StemHtml, string ExplanationHtml, string Difficulty)>> GetQuestionsLocalizedAsync(
        IEnumerable<string> questionUids, string sourceLang, string transLang, CancellationToken ct = default)
    {
        List<(string QuestionUid, string StemHtml, string ExplanationHtml, string Difficulty, string Direction)> qs = await _repo.GetQuestionsAsync(questionUids, ct);
        var reqs = new List<TranslationRequest>();
        foreach (var (qUid, stem, exp, difficulty, _) in qs)
        {
            reqs.Add(new("QuizQuestion", qUid, "StemHtml", sourceLang, transLang, stem ?? "", IsHtml: true));
            reqs.Add(new("QuizQuestion", qUid, "ExplanationHtml", sourceLang, transLang, exp ?? "", IsHtml: true));
            if (!string.IsNullOrWhiteSpace(difficulty))
                reqs.Add(new("QuizQuestion", qUid, "Difficulty", sourceLang, transLang, difficulty ?? "", IsHtml: false));

        }
        var map = await _ts.GetOrTranslateBatchAsync(null, reqs, ct);              // dictionary keyed by request instances
        // The index recovers, for a question uid and field name, the exact request object used as
        // a key in the translator's result. A request missing from that result makes the indexer
        // throw instead of falling back.
        var idx = reqs.ToDictionary(r => (r.SourceUid, r.SourceField), r => r);

        return [.. qs.Select(q => (q.QuestionUid,
            map[idx[(q.QuestionUid, "StemHtml")]],
            map[idx[(q.QuestionUid, "ExplanationHtml")]],
            string.IsNullOrWhiteSpace(q.Difficulty) ? "" : map[idx[(q.QuestionUid, "Difficulty")]]
            ))];
    }

    /// <summary>
    /// questionDirection maps a question uid to its direction. Only "T2N" keeps an option's
    /// contents untranslated, while "N2T", any other value, a missing entry or a null dictionary
    /// all cause translation.
    /// </summary>
    public async Task<IReadOnlyList<(string OptionUid, string ContentHtml)>> GetOptionsLocalizedAsync(
    IEnumerable<string> optionUids, string sourceLang, string transLang,
    IDictionary<string, string>? questionDirection = null, CancellationToken ct = default)
    {
        List<(string OptionUid, string QuestionUid, string ContentHtml)> ops = await _repo.GetOptionsAsync(optionUids, ct);
        var toTranslate = new List<TranslationRequest>();

        foreach (var (oUid, qUid, content) in ops)
        {
            // With no dictionary or no entry for the question, dir stays null and falls to the
            // translate branch of the switch below.
            var dir = (questionDirection != null && questionDirection.TryGetValue(qUid, out var d)) ? d : null;

            // If the question is T2N, option contents are not translated.
            // If N2T or unknown, we should translate them.
            var translate = dir switch { "T2N" => false, "N2T" => true, _ => true };

            // Detect HTML inside the option so the translator preserves markup
            if (translate && !string.IsNullOrWhiteSpace(content))
            {
                // Markup is detected per option, so plain-text options in the same batch are sent
                // with IsHtml false.
                var isHtml = HtmlHelper.LooksLikeHtml(content);
                toTranslate.Add(new("QuizOption", oUid, "ContentHtml", sourceLang, transLang, content, isHtml));
            }
        }

        var map = await _ts.GetOrTranslateBatchAsync(null, toTranslate, ct);
        // Keyed by option uid alone, so each queued option uid must appear only once.
        var idx = toTranslate.ToDictionary(r => r.SourceUid, r => r);

        return [.. ops.Select(o =>
        {
            var d = (questionDirection != null && questionDirection.TryGetValue(o.QuestionUid, out var dd)) ? dd : null;
            // The direction is worked out again for each output row, so that options are matched
            // to their own question's rule when results are assembled.
            var c = d switch { "T2N" => false, "N2T" => true, _ => true };

            // The stored content, or "" when it is null, is returned for T2N options, for blank
            // contents that were never queued, and for any request the translator left out. Only
            // the remaining options take the translated text.
            var text = (!c || !idx.TryGetValue(o.OptionUid, out var rq) || !map.TryGetValue(rq, out var t))
                        ? o.ContentHtml ?? ""
                        : t;

            return (o.OptionUid, text);
        })];
    }

    /// <summary>
    /// Queues the same question and option requests as the two methods above but only prewarms
    /// them. The source language defaults to "en", and the result is the number of entries the
    /// translator returns.
    /// </summary>
    public async Task<int> PrewarmQuizAsync(IEnumerable<string> questionUids, IEnumerable<string> optionUids, string transLang, string sourceLang = "en", IDictionary<string, string>? questionDirection = null, CancellationToken ct = default)
    {
        var qs = await _repo.GetQuestionsAsync(questionUids, ct);
        var ops = await _repo.GetOptionsAsync(optionUids, ct);

        var reqs = new List<TranslationRequest>();

        foreach (var (qUid, stem, exp, diff, _) in qs)
        {
            reqs.Add(new("QuizQuestion", qUid, "StemHtml", sourceLang, transLang, stem ?? "", IsHtml: true));
            reqs.Add(new("QuizQuestion", qUid, "ExplanationHtml", sourceLang, transLang, exp ?? "", IsHtml: true));
            if (!string.IsNullOrWhiteSpace(diff))
                reqs.Add(new("QuizQuestion", qUid, "Difficulty", sourceLang, transLang, diff ?? "", IsHtml: false));
        }

        foreach (var (oUid, qUid, content) in ops)
        {
            // Blank contents are dropped before the direction lookup, since they would add nothing
            // to translate.
            if (string.IsNullOrWhiteSpace(content))
                continue;

            var dir = (questionDirection != null && questionDirection.TryGetValue(qUid, out var d)) ? d : null;
            var translate = dir switch { "T2N" => false, "N2T" => true, _ => true };
            if (!translate)
                continue;

            var isHtml = HtmlHelper.LooksLikeHtml(content);
            reqs.Add(new("QuizOption", oUid, "ContentHtml", sourceLang, transLang, content, isHtml));
        }

        // Unlike the lookup methods, this one deduplicates, so repeated uids in either input
        // collapse to one request per field.
        reqs = reqs
        .GroupBy(r => (r.SourceTable, r.SourceUid, r.SourceField, r.TransLang, r.SourceKey ?? ""))
        .Select(g => g.First())
        .ToList();

        var result = await _ts.GetOrTranslateBatchAsync(null, reqs, ct);
        return result.Count;
    }
}
