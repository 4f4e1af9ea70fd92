/*
 * Reads and upserts word forms in the local database, where a form is identified by its target
 * language plus its normalized text. Every method creates and disposes its own context from the
 * factory. UpsertAsync handles one form with a single lookup. UpsertRangeAsync trims and
 * deduplicates a batch, drops entries with no lexeme id or whose lexeme row is absent, and fetches
 * candidate existing rows in one query. It then updates matches through ApplyUpdate and inserts
 * the rest as fresh copies from CloneForInsert before a single save.
 */
using Zalrator.Data;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace RenraVel.Services.LocalRepositories
{
    public class WordFormLocalRepository : IWordFormRepository
    {
        private readonly IDbContextFactory<LocalDbContext> _factory;

        public WordFormLocalRepository(IDbContextFactory<LocalDbContext> factory)
        {
            _factory = factory;
        }

        public async Task AddAsync(WordForm form, CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);
            await db.WordForms.AddAsync(form);
            await db.SaveChangesAsync();
        }

        public async Task UpsertAsync(WordForm item, CancellationToken ct = default)
        {
            if (item is null) return;

            // The trimmed values are used only for matching, and the item's own LangTarget and
            // FormTextNorm are not rewritten before it is added.
            var lang = (item.LangTarget ?? "").Trim();
            var norm = (item.FormTextNorm ?? "").Trim();
            if (string.IsNullOrWhiteSpace(lang) || string.IsNullOrWhiteSpace(norm))
                throw new ArgumentException("WordForm.UpsertAsync requires LangTarget and FormTextNorm.");

            await using var db = await _factory.CreateDbContextAsync(ct);

            // The row is tracked so ApplyUpdate's edits are saved; on a match the key fields and
            // LexemeId keep their stored values.
            var existing = await db.WordForms
                .FirstOrDefaultAsync(x => x.LangTarget == lang && x.FormTextNorm == norm, ct);

            if (existing is null)
            {
                db.WordForms.Add(item);
            }
            else
            {
                ApplyUpdate(existing, item);
            }

            await db.SaveChangesAsync(ct);
        }

        public async Task UpsertRangeAsync(IEnumerable<WordForm> items, CancellationToken ct = default)
        {
            if (items is null) return;

            await using var db = await _factory.CreateDbContextAsync(ct);

            // The Select mutates the caller's objects in place, trimming the two key fields and
            // LexemeId, with null becoming empty, before the blank-key filters run.
            var cleaned = items
                .Where(x => x is not null)
                .Select(x =>
                {
                    x.LangTarget     = (x.LangTarget ?? "").Trim();
                    x.FormTextNorm   = (x.FormTextNorm ?? "").Trim();
                    x.LexemeId = (x.LexemeId ?? "").Trim();
                    return x;
                })
                .Where(x => !string.IsNullOrWhiteSpace(x.LangTarget))
                .Where(x => !string.IsNullOrWhiteSpace(x.FormTextNorm))
                .ToList();

            if (cleaned.Count == 0) return;

            // true 去重：保留后者
            var dict = new Dictionary<(string Lang, string Norm), WordForm>(cleaned.Count);
            // Later entries overwrite earlier ones with the same key; for example, inputs (en,
            // run, A) then (en, run, B) leave one entry holding B.
            foreach (var x in cleaned)
                dict[(x.LangTarget, x.FormTextNorm)] = x;

            var finalList = dict.Values.ToList();
            if (finalList.Count == 0) return;

            // 过滤掉 WordId 为空/无效的条目（历史脏数据会触发 FK constraint）
            // 注意：EF `Contains(null)` 会生成 `= NULL` 语义，直接报 23503。
            // 我们把 WordId 为空视为显式脏数据：丢弃并 warn。
            var missing = finalList.Where(x => string.IsNullOrWhiteSpace(x.LexemeId)).ToList();
            if (missing.Count > 0)
            {
                foreach (var x in missing.Take(50))
                {
                    Helpers.LogHelper.Warn($"WordForm.UpsertRange missing LexemeId: {x.LangTarget}/{x.FormTextNorm}");
                }
                finalList = finalList.Where(x => !string.IsNullOrWhiteSpace(x.LexemeId)).ToList();
                if (finalList.Count == 0) return;
            }

            var wordIds = finalList
                .Select(x => x.LexemeId)
                .Distinct()
                .ToList();

            // Only ids that exist in WordLexemes come back; forms pointing at any other lexeme are
            // logged, up to 50 of them, and dropped so the save does not hit the foreign key.
            var existedWordIds = await db.WordLexemes.AsNoTracking()
                .Where(x => wordIds.Contains(x.LexemeId))
                .Select(x => x.LexemeId)
                .ToListAsync(ct);

            var existedWordIdSet = new HashSet<string>(existedWordIds, StringComparer.Ordinal);
            var missingWords = finalList.Where(x => !existedWordIdSet.Contains(x.LexemeId)).ToList();
            if (missingWords.Count > 0)
            {
                foreach (var x in missingWords.Take(50))
                {
                    Helpers.LogHelper.Warn(
                        $"WordForm.UpsertRange FK missing WordLexeme: LexemeId={x.LexemeId} key={x.LangTarget}/{x.FormTextNorm}");
                }
                finalList = finalList.Where(x => existedWordIdSet.Contains(x.LexemeId)).ToList();
                if (finalList.Count == 0) return;
            }

            // best-effort 批量取现有行（避免 N 次查询）
            var langSet = finalList.Select(x => x.LangTarget).Distinct().ToList();
            var normSet = finalList.Select(x => x.FormTextNorm).Distinct().ToList();

            var existingRows = await db.WordForms
                .Where(x => langSet.Contains(x.LangTarget) && normSet.Contains(x.FormTextNorm))
                .ToListAsync(ct);

            // ToDictionary relies on at most one stored row per (LangTarget, FormTextNorm) and
            // throws if a pair appears twice.
            var existingMap = existingRows.ToDictionary(x => (x.LangTarget, x.FormTextNorm));

            foreach (var item in finalList)
            {
                var key = (item.LangTarget, item.FormTextNorm);
                if (existingMap.TryGetValue(key, out var entity))
                {
                    ApplyUpdate(entity, item);
                }
                else
                {
                    // 强制 upsert：插入时使用独立实体 + 新主键，避免 entity 追踪/预落库导致取消后状态不一致
                    db.WordForms.Add(CloneForInsert(item));
                }
            }

            try
            {
                // A failed save is logged and then rethrown to the caller.
                await db.SaveChangesAsync(ct);
            }
            catch (Exception ex)
            {
                // The error line lists every element of the original items sequence as
                // lang,norm,lexemeId; entries, followed by the exception message.
                string ss = "";
                foreach(var item in items)
                {
                    ss += $"{item.LangTarget},{item.FormTextNorm},{item.LexemeId};";
                }

                Helpers.LogHelper.Error("WordFormLocalRepository.UpsertRange:" +ss +"," + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Copies only the content fields onto a tracked entity; FormId, the key pair, LexemeId and
        /// the Created fields keep their stored values, and UpdatedAt is set to the current UTC
        /// time rather than taken from incoming.
        /// </summary>
        private static void ApplyUpdate(WordForm entity, WordForm incoming)
        {
            entity.FormText      = incoming.FormText;
            entity.Tense         = incoming.Tense;
            entity.Note          = incoming.Note;
            entity.Source        = incoming.Source;
            entity.UpdatedAt     = DateTime.UtcNow;
        }

        /// <summary>
        /// Builds a new entity with a fresh GUID FormId instead of adding the caller's object.
        /// CreatedAt falls back to now when the incoming value is default(DateTime), and UpdatedAt
        /// is always now.
        /// </summary>
        private static WordForm CloneForInsert(WordForm x)
        {
            return new WordForm
            {
                FormId    = Guid.NewGuid().ToString(),
                LangTarget = x.LangTarget,
                FormTextNorm = x.FormTextNorm,
                LexemeId = x.LexemeId,
                FormText = x.FormText,
                Tense    = x.Tense,
                Note     = x.Note,
                Source   = x.Source,
                CreatedAt = x.CreatedAt == default ? DateTime.UtcNow : x.CreatedAt,
                CreatedBy = x.CreatedBy,
                UpdatedAt = DateTime.UtcNow,
                UpdatedBy = x.UpdatedBy,
            };
        }
        public async Task<string> GetOrCreateAsync(WordForm form, CancellationToken ct)
        {
            return form?.FormId;
        }

        public async Task<WordForm?> FindWordByFormAsync(string langTarget, string normalizedSurface, CancellationToken ct)
        {
            return await Task.FromResult(new WordForm());
        }

        /// <summary>
        /// Returns every form whose LexemeId equals wordId, or an empty list when none match.
        /// </summary>
        public async Task<List<WordForm>> GetByWordIdAsync(string wordId, CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);
            return await db.WordForms.Where(f => f.LexemeId == wordId).ToListAsync();
        }

        /// <summary>
        /// Matches on the display FormText rather than FormTextNorm and returns the first hit, or
        /// null when there is none.
        /// </summary>
        public async Task<WordForm> GetByInflectedFormAsync(string form, CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);
            return await db.WordForms.FirstOrDefaultAsync(f => f.FormText == form);
        }

        public async Task<List<WordForm>> GetChangedListAsync(string userId, DateTime? since, CancellationToken ct = default)
        {
           return await Task.FromResult(new List<WordForm>());
        }
    }
}
