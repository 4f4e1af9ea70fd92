/*
 * Turns a grammar analysis result into a new numbered version of grammar groups for a lesson. Each
 * group's display HTML is rendered once at save time and stored with its example rows.
 * SaveNewVersionAsync asks the repository for the next version and renders every group through
 * ToHtml. ToHtml fetches the example sentences' target and native text from the lesson item
 * service and assembles rules, sections and practice tests. The set, groups and examples are then
 * saved together. The remaining public methods forward queries and deletes to the repository.
 */
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using RenraVel.Helpers;
using RenraVel.Services.LocalServices;
using System.Net;
using System.Text;
using System.Text.Json;

namespace RenraVel.Services
{
    public class GrammarService : IGrammarService
    {
        private readonly IGrammarRepository _repo;
        private readonly ILessonItemLocalService _lessonItemService;

        public GrammarService(IGrammarRepository repo,
            ILessonItemLocalService lessonItemService)
        {
            _repo = repo;
            _lessonItemService = lessonItemService;
        }

        /// <summary>
        /// baseLang is stored on the set, while langNative only steers the HTML rendering of each
        /// group.
        /// </summary>
        public async Task<int> SaveNewVersionAsync(
            string lessonUid, string baseLang, string langNative, string model,
            GrammarGroupsResult result, CancellationToken ct = default)
        {
            var version = await _repo.GetNextVersionAsync(lessonUid, ct);
            var set = new GrammarSet
            {
                LessonUid = lessonUid,
                BaseLang = baseLang,
                Version = version,
                Model = model,
                CreatedAt = DateTime.UtcNow
            };

            // Rows are collected in memory and written in one SaveSetAsync call at the end. Each
            // group's HTML is awaited in turn, so groups are rendered one after another.
            var groups = new List<GrammarGroupRow>();
            var examples = new List<GrammarExampleRow>();

            foreach (var g in result.Groups)
            {
                // A blank GroupId gets a fresh GUID as its key. The other null text fields become
                // empty strings, and a null NoTranslateTerms is stored as the JSON "[]".
                var groupRow = new GrammarGroupRow
                {
                    GrammarSetId = set.GrammarSetId,
                    GroupKey = string.IsNullOrWhiteSpace(g.GroupId) ? Guid.NewGuid().ToString() : g.GroupId,
                    Title = g.Title,
                    TopicKey = g.TopicKey ?? "",
                    Level = g.Level ?? "",
                    Summary = g.Summary ?? "",
                    HtmlBody = await ToHtml(g, langNative),
                    WhyGrouped = g.WhyGrouped ?? "",
                    NoTranslateTermsJson = JsonSerializer.Serialize(g.NoTranslateTerms ?? [])
                };
                // Example rows point to their group through groupRow.GrammarGroupId, read while
                // building them. A group with null Examples adds no example rows.
                groups.Add(groupRow);
                // Example
                foreach (var ex in g.Examples ?? [])
                    examples.Add(new GrammarExampleRow
                    {
                        GrammarGroupId = groupRow.GrammarGroupId,
                        SentenceItemUid = ex.SentenceItemUid,
                        Snippet = ex.Snippet ?? "",
                        Note = ex.Note ?? ""
                    });
            }

            await _repo.SaveSetAsync(set, groups, examples, ct);
            return version;
        }

        private async Task<string> ToHtml(GrammarGroup g, string langNative)
        {
            // A missing TopicKey is split as "unknown", and the three parts feed only the
            // grammar-point link below.
            var (lang, role, itemKey) = Common.Split(g.TopicKey ?? "unknown");
            // summary
            var summary = WebUtility.HtmlEncode((g.Summary ?? "").Replace("本組重點在於", ""));
            // The summary drops that fixed phrase wherever it appears and is then HTML-encoded.
            // The link target is "lang.role" and its text "role:itemKey", with each part encoded
            // separately.
            var pointKey = $"<a href=\"{WebUtility.HtmlEncode(lang)}.{WebUtility.HtmlEncode(role)}\">{WebUtility.HtmlEncode(role)}:{WebUtility.HtmlEncode(itemKey)}</a>";

            // Examples
            var sids = (g.Examples ?? [])
                .Select(ex => ex.SentenceItemUid)
                .ToList();
            // Sentences are looked up in the app-wide target language and the native language
            // passed in. Each result becomes a list item holding the target text followed by the
            // native text.
            string langTarget = AppSettings.LangTarget;
            var lessonItem = await _lessonItemService.GetListWithSourcesAsync(sids, langTarget, langNative);
            var examples = string.Join("", lessonItem.Select(s =>
              $"<li>{WebUtility.HtmlEncode(s.Target)}<div>{WebUtility.HtmlEncode(s.Native)}</div>"));

            // Each rule becomes its own bullet. All Forms, and likewise all Markers, are joined
            // with commas into a single bullet each.
            var rules = string.Join("", g.Rules.Select(r => "<li>" + WebUtility.HtmlEncode(r) + "</li>"));
            var forms = WebUtility.HtmlEncode(string.Join(',', g.Forms));
            var makers = WebUtility.HtmlEncode(string.Join(',', g.Markers));
            var points = string.Join("", (g.Examples ?? []).Select(ex =>
                $"<li data-sid=\"{WebUtility.HtmlEncode(ex.SentenceItemUid)}\">{WebUtility.HtmlEncode(ex.Snippet)}<div class=\"note\">{WebUtility.HtmlEncode(ex.Note)}</div></li>"));
            var tests = BuildTestsHtml(g);
            // The three sections are always emitted in this order, and SectionHtml falls back to a
            // bare heading when a section is absent.
            string htmlSectionBasic = SectionHtml("basic", "基本資訊", g);
            string htmlSectionSyntax = SectionHtml("syntax", "句構分析", g);
            string htmlSectionTense = SectionHtml("tense", "時態/語法分析", g);

            string html = $@"
  <h3>句子:</h3>
    <ul>{examples}</ul>
  <h3>文法:{pointKey}</h3>
  <h3>重點:{summary}</h3>
  <h3>規則:</h3>
  <ul>
      {rules}
      <li>‧{forms}</li>
      <li>‧{makers}</li>
  </ul>
  {htmlSectionBasic}
  {htmlSectionSyntax}
  {htmlSectionTense}
  <h3>例句</h3><ul>{points}</ul>
  <h3>練習題</h3>
    {tests}
  <p><hr></p>";

            return html;
        }

        public Task DeleteVersionAsync(string lessonUid, int version, CancellationToken ct = default)
            => _repo.DeleteSetAsync(lessonUid, version, ct);

        public async Task<List<GrammarGroupRow>> GetGroupsWithExamplesAsync(string lessonUid, int? version = null, CancellationToken ct = default)
        {
            return await _repo.GetGroupsWithExamplesAsync(lessonUid, version, ct);
        }
        public async Task<string> GetHTMLByGroupIdsAsync(string grammarGroupIds, string langNative, CancellationToken ct = default)
        {
            return await _repo.GetHTMLByGroupIdsAsync(grammarGroupIds, ct);
        }
        public async Task<string> GetHTMLByGroupIdsAsync(IEnumerable<string> groupIds, string langNative, CancellationToken ct = default)
        {
            return await _repo.GetHTMLByGroupIdsAsync(groupIds, ct);
        }

        /// <summary>
        /// The audio element is appended before the image, and an option with neither path yields
        /// an empty string.
        /// </summary>
        static string BuildOptionMedia(GrammarTestOption op)
        {
            // audioPath / imagePath 視為 Uri（May be asset:// / file:// / HTTP）
            // Web 可直接 <audio src="...">; <img src="...">
            var sb = new StringBuilder();
            if (!string.IsNullOrWhiteSpace(op.AudioPath))
                sb.Append($"<audio src=\"{WebUtility.HtmlEncode(op.AudioPath)}\" preload=\"metadata\" controls></audio>");
            if (!string.IsNullOrWhiteSpace(op.ImagePath))
                sb.Append($"<img src=\"{WebUtility.HtmlEncode(op.ImagePath)}\" alt=\"\"/>");
            return sb.ToString();
        }

        private static string BuildTestsHtml(GrammarGroup g)
        {
            // A null or empty test list renders nothing, not even the outer ordered list.
            if (g.Tests == null || g.Tests.Count == 0)
                return "";

            var list = string.Join("", g.Tests.Select((q, idx) =>
            {
                // StemHtml and option Html keep their markup through the note sanitizer, which
                // drops scripts and event attributes. The plain-text fallbacks are encoded.
                var stem = !string.IsNullOrWhiteSpace(q.StemHtml)
                    ? NoteContentHelper.SanitizeHtml(q.StemHtml)
                    : WebUtility.HtmlEncode(q.Stem);

                // The data-sid attribute, with its leading space, is emitted only when the
                // question names a sentence.
                var dsid = string.IsNullOrWhiteSpace(q.SentenceItemUid) ? "" : $" data-sid=\"{WebUtility.HtmlEncode(q.SentenceItemUid)}\"";

                var opts = string.Join("", q.Options.Select((op, j) =>
                {
                    // Labels follow option order: index 0 is "A" and index 2 is "C".
                    var label = ((char)('A' + j)).ToString();
                    var opHtml = !string.IsNullOrWhiteSpace(op.Html)
                        ? NoteContentHelper.SanitizeHtml(op.Html)
                        : WebUtility.HtmlEncode(op.Text ?? "");
                    var media = BuildOptionMedia(op);

                    // Only the option whose index equals CorrectIndex gets data-correct="true". If
                    // CorrectIndex is outside the option range, no option does.
                    return $"<li class=\"option\" data-index=\"{j}\" data-correct=\"{(j == q.CorrectIndex ? "true" : "false")}\">" +
                           $"<span class=\"label\">{label}.</span> " +
                           $"<span class=\"content\">{opHtml}</span>{media}</li>";
                }));

                // A blank explanation is left out entirely rather than emitted as an empty div.
                var expl = string.IsNullOrWhiteSpace(q.Explanation)
                    ? ""
                    : $"<div class=\"explanation\">{WebUtility.HtmlEncode(q.Explanation)}</div>";

                // The question item carries the encoded QuestionId and the raw CorrectIndex as
                // data attributes.
                return $"<li class=\"test\" data-qid=\"{WebUtility.HtmlEncode(q.QuestionId)}\" data-correct-index=\"{q.CorrectIndex}\"{dsid}>" +
                       $"<div class=\"stem\">{stem}</div>" +
                       $"<ol class=\"options\" type=\"A\">{opts}</ol>{expl}</li>";
            }));

            return $"<ol class=\"tests\">{list}</ol>";
        }

        public async Task<List<string>> GetGroupIdsByLessonsAsync(IEnumerable<string> lessonUids, CancellationToken ct = default)
            => await _repo.GetGroupIdsByLessonsAsync(lessonUids, ct);

        public async Task<List<(string Id, string Title, string Summary, string Html)>> GetGroupsByLangAsync(string sourceLang, CancellationToken ct = default)
            => await _repo.GetGroupsByLangAsync(sourceLang, ct);

        public async Task<List<string>> GetGroupIdsByLangAsync(string sourceLang, CancellationToken ct = default)
            => await _repo.GetGroupIdsByLangAsync(sourceLang, ct);

        public async Task<List<(string Id, string Snippet, string Note)>> GetExamplesByLangAsync(string sourceLang, CancellationToken ct = default)
            => await _repo.GetExamplesByLangAsync(sourceLang, ct);

        public async Task<List<(string Id, string Title, string Summary, string Html)>> GetGroupsByIdsAsync(IEnumerable<string> groupIds, string sourceLang, CancellationToken ct = default)
            => await _repo.GetGroupsByIdsAsync(groupIds, sourceLang, ct);

        public async Task<List<(string Id, string Snippet, string Note)>> GetExamplesByIdsAsync(IEnumerable<string> exampleIds, CancellationToken ct)
            => await _repo.GetExamplesByIdsAsync(exampleIds, ct);

        static string SectionHtml(string id, string title, GrammarGroup g)
        {
            // Matches by section id and takes the first hit. A null Sections list also ends up in
            // the fallback.
            var sec = g.Sections?.FirstOrDefault(s => s.Id == id);
            if (sec is null) return $"<h3>{title}</h3>"; // 保底防 null
            var items = string.Join("", sec.Bullets.Select(b => $"<li>{WebUtility.HtmlEncode(b)}</li>"));
            // A found section uses its own Title. The title argument appears only in the fallback
            // heading.
            return $"<h3>{WebUtility.HtmlEncode(sec.Title)}</h3><ul>{items}</ul>";
        }
    }
}
