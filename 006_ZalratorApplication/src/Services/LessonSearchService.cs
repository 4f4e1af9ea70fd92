/*
 * Returns one page of lessons matching optional language filters and a parsed query string.
 * LessonSearchQueryParser splits the query into hashtags and keywords, and each term adds its own
 * Where clause, so a lesson must satisfy every term. All filtering is done in the database with
 * LIKE patterns. Results are sorted by title, paged, read without tracking, and mapped to DTOs
 * whose hashtags are re-extracted from the memo.
 */
using Zalrator.Application.Helpers;
using Zalrator.Contracts.Shared;
using Zalrator.Data;
using Zalrator.Data.Helpers;
using Microsoft.EntityFrameworkCore;
using static Microsoft.EntityFrameworkCore.EF;

namespace Zalrator.Application.Services
{


    public class LessonSearchService : ILessonSearchService
    {
        private readonly RemoteDbContext _db;

        public LessonSearchService(RemoteDbContext db)
        {
            _db = db;
        }

        public async Task<List<LessonSearchResultDto>> SearchAsync(
            LessonSearchRequestDto request,
            CancellationToken ct = default)
        {
            // ── 解析查詢字串 ──────────────────────────────────────────────────────
            var parsed = LessonSearchQueryParser.ParseQuery(request.Query);


            // ── 建立基底查詢 ─────────────────────────────────────────────────────
            var query = _db.Lessons
                .Include(l => l.Items)
                .AsQueryable();

            // 語言過濾
            if (!string.IsNullOrWhiteSpace(request.LangTarget))
                query = query.Where(l => l.LangTarget == request.LangTarget);
            if (!string.IsNullOrWhiteSpace(request.LangNative))
                query = query.Where(l => l.LangNative == request.LangNative);

            // ── 條件 1：同時包含所有「標籤」 ───────────────────────────────────────
            if (parsed.Hashtags.Any())
            {
                // Hashtags are matched only as substrings of Memo, so the tag cat also matches a
                // memo containing category; a lesson with a null memo fails any hashtag filter.
                foreach (var tag in parsed.Hashtags)
                {
                    // 用 LIKE 比對（EF Core 方式）
                    var t = tag;
                    query = query.Where(l =>
                        l.Memo != null && EF.Functions.Like(l.Memo, $"%{t}%")
                    );
                }
            }

            // ── 條件 2：同時包含所有「關鍵字」 ────────────────────────────────────
            if (parsed.Keywords.Any())
            {
                // A keyword passes when it appears in the title, the memo, or any item's
                // TargetChunks; separate keywords may each be satisfied by a different field.
                foreach (var keyword in parsed.Keywords)
                {
                    // 用 LIKE 比對，在 LessonTitle、Memo、Item.TargetChunks 中搜尋
                    var k = keyword;
                    query = query.Where(l =>
                        EF.Functions.Like(l.LessonTitle, $"%{k}%") ||
                        (l.Memo != null && EF.Functions.Like(l.Memo, $"%{k}%")) ||
                        l.Items.Any(i =>
                            // Target and Native are not columns (Target reads TargetChunks; native
                            // text lives in translations), so the stored chunks are searched.
                            i.TargetChunks != null && EF.Functions.Like(i.TargetChunks, $"%{k}%"))
                    );
                }
            }

            // ── 分頁 ─────────────────────────────────────────────────────────────
            var page = request.Page <= 0 ? 1 : request.Page;
            // Non-positive page or size fall back to 1 and 20; page 3 with size 20 skips 40
            // lessons and takes the next 20.
            var pageSize = request.PageSize <= 0 ? 20 : request.PageSize;

            // Ordering by title before Skip and Take gives the paging a defined sequence to cut
            // from.
            var results = await query
                .OrderBy(l => l.LessonTitle)
                .Skip((page - 1) * pageSize)
                .Take(pageSize)
                .AsNoTracking()
                .ToListAsync(ct);
         
            var mapped = results.Select(l =>
            {
                // Result hashtags come from the memo text itself, not from the parsed query.
                var hashtags = HashtagHelper.Extract(l.Memo);

                return new LessonSearchResultDto
                {
                    LessonUid = l.LessonUid,
                    Name = l.LessonTitle,
                    Memo = l.Memo,
                    LangTarget = l.LangTarget,
                    LangNative = l.LangNative,
                    Hashtags = hashtags
                };
            }).ToList();
            return mapped;
        }
    }
}
