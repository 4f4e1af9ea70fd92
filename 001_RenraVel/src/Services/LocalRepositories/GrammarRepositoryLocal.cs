/*
 * Stores and reads versioned grammar sets, each holding groups that hold examples, through an
 * Entity Framework context. Writers save a set under a lesson with a version number taken from
 * GetNextVersionAsync, and readers fetch the newest or a chosen version, or filter groups and
 * examples by the set's BaseLang. Group text is turned into a standalone HTML page by
 * GetHTMLByGroupIdsAsync, which wraps it with WrapHtml. Every method goes through the same
 * injected context, so tracked entities and pending changes are shared across calls made on one
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using Zalrator.Data;
using Microsoft.EntityFrameworkCore;

namespace RenraVel.Services.LocalRepositories
{
    /// <summary>
    /// Implements IGrammarRepository on the local database; the set → group → example hierarchy is
    /// linked by GrammarSetId and GrammarGroupId.
    /// </summary>
    public class GrammarRepositoryLocal : IGrammarRepository
    {
        /// <summary>
        /// The context is supplied from outside and is never disposed here, so its lifetime belongs
        /// to whoever created it.
        /// </summary>
        private readonly LocalDbContext _db;
        public GrammarRepositoryLocal(LocalDbContext db)
        {
            _db = db;
        }
        #region Grammar Import/Export

        /// <summary>
        /// Casting Version to int? makes MaxAsync return null on a lesson with no sets instead of
        /// throwing, so the first version is 1; with stored versions 1, 2 and 3 the result is 4.
        /// </summary>
        public async Task<int> GetNextVersionAsync(string lessonUid, CancellationToken ct = default)
        {
            var max = await _db.GrammarSets.Where(x => x.LessonUid == lessonUid).Select(x => (int?)x.Version).MaxAsync(ct);
            return (max ?? 0) + 1;
        }

        /// <summary>
        /// The three SaveChangesAsync calls run in order: set, then groups, then examples. Examples
        /// are added exactly as given, so each one must already carry a GrammarGroupId that matches
        /// a group saved in the second step.
        /// </summary>
        public async Task<GrammarSet> SaveSetAsync(GrammarSet set, IEnumerable<GrammarGroupRow> groups, IEnumerable<GrammarExampleRow> examples, CancellationToken ct = default)
        {
            _db.GrammarSets.Add(set);
            // The set carries its GrammarSetId from creation; it is saved first so that the
            // groups below point at a stored set.
            await _db.SaveChangesAsync(ct); // 完成 GrammarSetId

            // 把 set 的 Id 帶給 groups
            var gAdded = groups.ToList();
            // ToList materialises the groups once, so the id assigned in this loop is on the same
            // objects that AddRange receives.
            foreach (var w in gAdded) w.GrammarSetId = set.GrammarSetId;

            _db.GrammarGroups.AddRange(gAdded);
            await _db.SaveChangesAsync(ct);

            _db.GrammarExamples.AddRange(examples);
            await _db.SaveChangesAsync(ct);

            return set;
        }

        /// <summary>
        /// Loads the set together with its groups and examples so that all three levels can be
        /// removed explicitly. A single SaveChangesAsync then commits all the deletions; if no set
        /// matches, nothing changes and no error is raised.
        /// </summary>
        public async Task DeleteSetAsync(string lessonUid, int version, CancellationToken ct = default)
        {
            var s = await _db.GrammarSets
                .Include(x => x.Groups)
                .ThenInclude(g => g.Examples)
                .FirstOrDefaultAsync(x => x.LessonUid == lessonUid && x.Version == version, ct);

            // A lessonUid/version pair that matches nothing is treated as already deleted.
            if (s == null) return;

            // 手動刪除例句、分組與文法集
            _db.GrammarExamples.RemoveRange(s.Groups.SelectMany(g => g.Examples));
            _db.GrammarGroups.RemoveRange(s.Groups);
            _db.GrammarSets.Remove(s);
            await _db.SaveChangesAsync(ct);
        }

        /// <summary>
        /// Returns the highest-version set for the lesson with its groups and examples eagerly
        /// loaded, or null if the lesson has none.
        /// </summary>
        public async Task<GrammarSet?> GetLatestSetAsync(string lessonUid, CancellationToken ct = default)
        {
            return await _db.GrammarSets
                .Where(x => x.LessonUid == lessonUid)
                .OrderByDescending(x => x.Version)
                .Include(x => x.Groups).ThenInclude(g => g.Examples)
                .FirstOrDefaultAsync(ct);
        }

        /// <summary>
        /// With a version given, only groups of that set are returned; without one, a separate
        /// query first finds the highest version for the lesson. Results are ordered by Title and
        /// include their examples.
        /// </summary>
        public async Task<List<GrammarGroupRow>> GetGroupsWithExamplesAsync(string lessonUid, int? version = null, CancellationToken ct = default)
        {
            var q = _db.GrammarGroups
                .Include(g => g.Examples)
                .Include(g => g.Set)
                .Where(g => g.Set.LessonUid == lessonUid);

            if (version.HasValue)
                q = q.Where(g => g.Set.Version == version.Value);
            else
            {
                // 沒給 version 就取最新
                var latest = await _db.GrammarSets
                    .Where(s => s.LessonUid == lessonUid)
                    .OrderByDescending(s => s.Version)
                    .Select(s => s.Version)
                    .FirstOrDefaultAsync(ct);
                // If the lesson has no sets, latest falls back to int's default of 0, so the
                // filter matches version 0 and normally yields an empty list.
                q = q.Where(g => g.Set.Version == latest);
            }

            return await q.OrderBy(g => g.Title).ToListAsync(ct);
        }

        public Task<string> GetHTMLByGroupIdsAsync(string grammarGroupIds, CancellationToken ct = default)
        {
            var ids = grammarGroupIds
            .Split(new[] { ',', ';', ' ', '\n', '\r', '\t' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(s => s.Trim())
            .Where(s => !string.IsNullOrEmpty(s))
            .Distinct()
            .ToList();
            return Task.FromResult("");
        }
        /// <summary>
        /// Builds one section per group, ordered by Title, and wraps the result with WrapHtml. Null
        /// input is treated as empty. Empty input and ids that match no group each return a page
        /// that holds only a short message, never an empty string.
        /// </summary>
        public async Task<string> GetHTMLByGroupIdsAsync(IEnumerable<string> groupIds, CancellationToken ct = default)
        {
            // 去重 + 防呆
            var idList = (groupIds ?? Array.Empty<string>()).Distinct().ToList();
            if (idList.Count == 0)
            {
                return WrapHtml("<p>（沒有指定任何文法分組）</p>");
            }

            // 查出指定分組與其例句
            var groups = await _db.GrammarGroups
                .Include(g => g.Examples)
                .Where(g => idList.Contains(g.GrammarGroupId))
                .OrderBy(g => g.Title)
                .ToListAsync(ct);

            if (groups.Count == 0)
            {
                return WrapHtml("<p>（找不到對應的文法分組）</p>");
            }

            // 以分組內容為主（資料本身已是 HTML）
            var sb = new StringBuilder();
            foreach (var g in groups)
            {
                // GroupKey is HTML-encoded for both the id and data-group-key attributes, and
                // Title is encoded as heading text; a key "a b" produces id="g-a b".
                sb.AppendLine($@"<section class=""group"" id=""g-{WebUtility.HtmlEncode(g.GroupKey)}"" data-group-key=""{WebUtility.HtmlEncode(g.GroupKey)}"">
  <h2>{WebUtility.HtmlEncode(g.Title)}</h2>");

                // Summary and HtmlBody are each added only when they contain non-whitespace text,
                // so a group may render as a title alone.
                if (!string.IsNullOrWhiteSpace(g.Summary))
                    sb.AppendLine($@"  <p class=""summary"">{WebUtility.HtmlEncode(g.Summary)}</p>");

                if (!string.IsNullOrWhiteSpace(g.HtmlBody))
                    sb.AppendLine($"  {g.HtmlBody}");


                sb.AppendLine("</section>");
            }

            var html = WrapHtml(sb.ToString());
            return html;
        }

        /// <summary>
        /// Parses jsonArray as a JSON array of strings and writes an h3 plus a bulleted list with
        /// every item encoded. Blank input, an empty array or JSON that cannot be parsed writes
        /// nothing; a parse failure can leave the heading already appended if it happens after it.
        /// </summary>
        private static void TryAppendList(StringBuilder sb, string title, string jsonArray)
        {
            if (string.IsNullOrWhiteSpace(jsonArray)) return;
            try
            {
                var items = JsonSerializer.Deserialize<List<string>>(jsonArray) ?? new List<string>();
                if (items.Count == 0) return;

                sb.AppendLine($"  <h3>{WebUtility.HtmlEncode(title)}</h3><ul>");
                foreach (var it in items)
                    sb.AppendLine($"    <li>{WebUtility.HtmlEncode(it)}</li>");
                sb.AppendLine("  </ul>");
            }
            catch { /* JSON 不合法就略過 */ }
        }

        /// <summary>
        /// Works like TryAppendList but renders each item as a span with class chip inside a chips
        /// div; on blank, empty or invalid input it likewise writes nothing.
        /// </summary>
        private static void TryAppendChips(StringBuilder sb, string title, string jsonArray)
        {
            if (string.IsNullOrWhiteSpace(jsonArray)) return;
            try
            {
                var items = JsonSerializer.Deserialize<List<string>>(jsonArray) ?? new List<string>();
                if (items.Count == 0) return;

                sb.AppendLine($"  <h3>{WebUtility.HtmlEncode(title)}</h3><div class=\"chips\">");
                foreach (var it in items)
                    sb.AppendLine($"    <span class=\"chip\">{WebUtility.HtmlEncode(it)}</span>");
                sb.AppendLine("  </div>");
            }
            catch { }
        }

        /// <summary>
        /// Doubled braces are escapes in the interpolated string and come out as single CSS and
        /// JavaScript braces. On mouseup the script turns any selection into a navigation to a
        /// custom-scheme URL carrying the URI-encoded text. Both the listener and the body's
        /// onmouseup run, so one selection triggers a jsbridge:showmenu: navigation with the raw
        /// text and a selectedtext: navigation with the trimmed text.
        /// </summary>
        private static string WrapHtml(string body)
        {
            return $@"<!DOCTYPE html>
<html>
<head>
<meta charset=""utf-8"" />
<meta name=""viewport"" content=""width=device-width, initial-scale=1"" />
<style>
  body {{ font-family: -apple-system, BlinkMacSystemFont, ""Segoe UI"", Roboto, ""Noto Sans"", ""PingFang TC"", ""Microsoft JhengHei"", Arial, sans-serif; padding: 16px; line-height: 1.6; }}
  h2 {{ margin: 16px 0 8px; }}
  .group {{ margin-bottom: 24px; padding-bottom: 16px; border-bottom: 1px solid #eee; }}
  ul {{ padding-left: 20px; }}
  .examples li {{ margin-bottom: 6px; }}
  .note {{ font-size: 0.9em; color: #666; }}
  .chips {{ display: flex; flex-wrap: wrap; gap: 8px; }}
  .chip {{ display: inline-block; padding: 4px 8px; border-radius: 12px; background: #f1f3f5; }}
  mark {{ background: #fff3bf; }}
</style>
</head>
<body onmouseup=""onSelected()"">
<script>
document.addEventListener(""mouseup"", function () {{
    const selection = window.getSelection();
    const selectedText = selection.toString();
    if (selectedText.length > 0) {{
        location.href = ""jsbridge:showmenu:"" + encodeURIComponent(selectedText);
    }}
}});
function onSelected() {{
    const selection = window.getSelection().toString().trim();
    if (selection.length > 0) {{
        location.href = ""selectedtext:"" + encodeURIComponent(selection);
    }}
}}
</script>
{body}
</body>
</html>";
        }
        /// <summary>
        /// Resolves lessons to set ids, then set ids to group ids, in two untracked queries.
        /// Duplicate lessons are removed first, and an empty input or no matching sets returns an
        /// empty list before the next query runs.
        /// </summary>
        public async Task<List<string>> GetGroupIdsByLessonsAsync(IEnumerable<string> lessonUids, CancellationToken ct = default)
        {
            var lu = lessonUids.Distinct().ToList();
            if (lu.Count == 0) return new();
            var setIds = await _db.GrammarSets.AsNoTracking()
                .Where(s => lu.Contains(s.LessonUid))
                .Select(s => s.GrammarSetId).Distinct().ToListAsync(ct);
            if (setIds.Count == 0) return new();

            return await _db.GrammarGroups.AsNoTracking()
                .Where(g => setIds.Contains(g.GrammarSetId))
                .Select(g => g.GrammarGroupId)
                .Distinct().ToListAsync(ct);
        }

        /// <summary>
        /// Joins groups to their sets and keeps those whose set BaseLang equals sourceLang. The Md
        /// slot of each tuple holds HtmlBody, and null Title, Summary or HtmlBody become empty
        /// strings.
        /// </summary>
        public async Task<List<(string Id, string Title, string Summary, string Md)>> GetGroupsByLangAsync(string sourceLang, CancellationToken ct = default)
        {
            var rows = await (
                from g in _db.GrammarGroups.AsNoTracking()
                join s in _db.GrammarSets.AsNoTracking()
                  on g.GrammarSetId equals s.GrammarSetId
                where s.BaseLang == sourceLang
                select new { g.GrammarGroupId, g.Title, g.Summary, g.HtmlBody }
                            ).ToListAsync(ct);

            return rows.Select(r => (
                r.GrammarGroupId,
                r.Title ?? "",
                r.Summary ?? "",
                r.HtmlBody ?? ""
            )).ToList();
        }

        /// <summary>
        /// Uses the same BaseLang join as GetGroupsByLangAsync but returns only the group ids, with
        /// no ordering or de-duplication.
        /// </summary>
        public async Task<List<string>> GetGroupIdsByLangAsync(string sourceLang, CancellationToken ct = default)
        {
            return await (
                from g in _db.GrammarGroups.AsNoTracking()
                join s in _db.GrammarSets.AsNoTracking()
                  on g.GrammarSetId equals s.GrammarSetId
                where s.BaseLang == sourceLang
                select g.GrammarGroupId
            ).ToListAsync(ct);
        }

        /// <summary>
        /// Follows example → group → set to filter examples by the set's BaseLang; null Snippet and
        /// Note become empty strings.
        /// </summary>
        public async Task<List<(string ExampleId, string Snippet, string Note)>> GetExamplesByLangAsync(string sourceLang, CancellationToken ct = default)
        {
            var rows = await (
                from e in _db.GrammarExamples.AsNoTracking()
                join g in _db.GrammarGroups.AsNoTracking()
                  on e.GrammarGroupId equals g.GrammarGroupId
                join s in _db.GrammarSets.AsNoTracking()
                  on g.GrammarSetId equals s.GrammarSetId
                where s.BaseLang == sourceLang
                select new { e.GrammarExampleId, e.Snippet, e.Note }
                            ).ToListAsync(ct);

            return rows.Select(r => (
                r.GrammarExampleId,
                r.Snippet ?? "",
                r.Note ?? ""
            )).ToList();
        }

        /// <summary>
        /// Paged form of GetGroupsByLangAsync. Ordering by GrammarGroupId before Skip/Take gives
        /// each page a stable position; skip 20 with take 10 returns the 21st to 30th groups in id
        /// order.
        /// </summary>
        public async Task<List<(string Id, string Title, string Summary, string Md)>> GetGroupsByLangAsync(
    string sourceLang, int skip, int take, CancellationToken ct = default)
        {
            var rows = await (
                from g in _db.GrammarGroups.AsNoTracking()
                join s in _db.GrammarSets.AsNoTracking()
                  on g.GrammarSetId equals s.GrammarSetId
                where s.BaseLang == sourceLang
                orderby g.GrammarGroupId   // ← 穩定排序，避免分頁重複
                select new { g.GrammarGroupId, g.Title, g.Summary, g.HtmlBody }
            ).Skip(skip).Take(take).ToListAsync(ct);

            return rows.Select(r => (r.GrammarGroupId, r.Title ?? "", r.Summary ?? "", r.HtmlBody ?? ""))
                       .ToList();
        }

        /// <summary>
        /// Blank ids are dropped and the rest are trimmed and de-duplicated before the query. When
        /// sourceLang is not blank, a join restricts the groups to sets with that BaseLang. No
        /// ordering is applied, so rows come back in whatever order the query returns them.
        /// </summary>
        public async Task<List<(string Id, string Title, string Summary, string Md)>>
            GetGroupsByIdsAsync(IEnumerable<string> groupIds, string? sourceLang = null, CancellationToken ct = default)
        {
            // ✅ 唯一一次材化
            var ids = (groupIds ?? Enumerable.Empty<string>())
                        .Where(s => !string.IsNullOrWhiteSpace(s))
                        .Select(s => s.Trim())
                        .Distinct()
                        .ToList();

            // An empty id list returns at once, with no database round trip.
            if (ids.Count == 0) return new();

            IQueryable<GrammarGroupRow> q = _db.GrammarGroups.AsNoTracking();

            if (!string.IsNullOrWhiteSpace(sourceLang))
            {
                q = (from g in q
                     join s in _db.GrammarSets.AsNoTracking() on g.GrammarSetId equals s.GrammarSetId
                     where s.BaseLang == sourceLang
                     select g);
            }

            // EF 會把 ids 轉成 IN (...)；不要再 ArrayToString 當文字
            var rows = await q
                .Where(g => ids.Contains(g.GrammarGroupId))
                .Select(g => new { g.GrammarGroupId, g.Title, g.Summary, g.HtmlBody })
                .ToListAsync(ct);

            return rows.Select(r => (
                r.GrammarGroupId,
                r.Title ?? "",
                r.Summary ?? "",
                r.HtmlBody ?? ""
            )).ToList();
        }

        /// <summary>
        /// Returns examples in the order their ids first appear in the input, skipping ids with no
        /// stored example. Null input returns an empty list; ids are trimmed and de-duplicated with
        /// ordinal comparison, so case matters.
        /// </summary>
        public async Task<List<(string ExampleId, string Snippet, string Note)>>
            GetExamplesByIdsAsync(IEnumerable<string> exampleIds, CancellationToken ct)
        {
            if (exampleIds is null) return new();

            // 去空白 + 去重（保留原順序，避免 N+1 查詢）
            var ids = exampleIds
                .Where(s => !string.IsNullOrWhiteSpace(s))
                .Select(s => s.Trim())
                .Distinct(StringComparer.Ordinal)
                .ToList();

            if (ids.Count == 0) return new();

            var result = new List<(string ExampleId, string Snippet, string Note)>(ids.Count);

            // Keeps each Contains query to at most 400 parameters; 900 ids are sent as batches of
            // 400, 400 and 100.
            const int batchSize = 400; // 依 DB 參數上限，小於 1000

            // 小工具：把 IEnumerable 切塊
            IEnumerable<string[]> Chunk(IEnumerable<string> src, int size)
            {
                // The bucket is copied with ToArray before it is cleared, so each yielded batch
                // stays intact while the next one fills.
                var bucket = new List<string>(size);
                foreach (var x in src)
                {
                    bucket.Add(x);
                    if (bucket.Count >= size)
                    {
                        yield return bucket.ToArray();
                        bucket.Clear();
                    }
                }
                // Yields the final partial batch; without this step the last ids would be lost
                // whenever the total is not a multiple of size.
                if (bucket.Count > 0) yield return bucket.ToArray();
            }

            foreach (var batch in Chunk(ids, batchSize))
            {
                var rows = await _db.GrammarExamples
                    .AsNoTracking()
                    .Where(e => batch.Contains(e.GrammarExampleId))
                    .Select(e => new { e.GrammarExampleId, e.Snippet, e.Note })
                    .ToListAsync(ct);

                // 以傳入順序輸出（查無者略過）
                // 建 dictionary 加速查找
                var map = rows.ToDictionary(r => r.GrammarExampleId, r => r);
                // Walking the batch instead of the query rows restores the caller's order; the
                // dictionary gives each lookup constant time.
                foreach (var id in batch)
                {
                    if (map.TryGetValue(id, out var r))
                        result.Add((r.GrammarExampleId, r.Snippet ?? "", r.Note ?? ""));
                }
            }

            // Batches run one after another and append in sequence, so the order also holds across
            // batch boundaries.
            return result;
        }
        #endregion

    }
}
