/*
 * Serves stored translations for table, uid and field triples, and fills gaps through one
 * translator provider, which is created when the service is built. Each result is stored as a new
 * versioned row. Source text is normalized and hashed first, so rows made from the current text
 * rank above rows made from older text. The single path runs TryGetAsync, then a plain or HTML
 * translation, then SaveRecordAsync. The batch path reads all candidates in one query, translates
 * HTML items one by one and plain items in one provider call per language pair, and saves each
 * result.
 */
using Zalrator.Contracts.Helpers;
using Zalrator.Contracts.Shared;
using Zalrator.Data;
using Zalrator.Domain.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace RenraVel.Services.Translators
{
    public class AITranslatorService : IAITranslatorService
    {
        private readonly LocalDbContext _db;
        private readonly ITranslatorProviderFactory _factory;
        private readonly ITranslatorProvider _provider;
        private readonly IHtmlDomTranslator _html;
        private readonly ILogger<TranslationService> _log;


        public AITranslatorService(
            LocalDbContext db,
            ITranslatorProviderFactory factory,
            IHtmlDomTranslator html,
            ILogger<TranslationService> log)
        {
            _db = db;
            _factory = factory;
            _html = html;
            _log = log;
            // Every translation this instance makes, and the Vendor and Model written on each
            // saved row, come from this one provider.
            _provider = _factory.Create();
        }




        // 1) plain-text: TryGetAsync (return null if missing; rows with a matching source hash win)
        public async Task<string?> TryGetAsync(TranslationRequest req, CancellationToken ct = default)
        {
            // Rows match on table, uid, field and target language only. The hash only ranks them,
            // so an older matching-hash row beats a newer stale one, and a stale row is still
            // returned when none matches. Null comes back only when no row exists or its text is
            // null.
            var norm = Normalize(req.SourceValue);
            var hash = KeyHelper.Sha256(norm);

            return (await _db.Translations
                .Where(x => x.SourceTable == req.SourceTable && x.SourceUid == req.SourceUid && x.SourceField == req.SourceField &&
                            x.TransLang == req.TransLang)
                .OrderByDescending(x => x.SourceHash == hash)
                .ThenByDescending(x => x.UpdatedAt)
                .FirstOrDefaultAsync(ct))?.TranslationText;
        }

        // 2) Takes a request shape (nice for DI and avoids param ordering bugs)
        public async Task<string> GetOrTranslateAsync(
            string lessonUid,
            TranslationRequest req,
            CancellationToken ct = default)
        {
            // The hash is taken from the same normalized form that TryGetAsync hashes, so a row
            // saved here counts as current in later lookups.
            var norm = Normalize(req.SourceValue);
            var hash = KeyHelper.Sha256(norm);

            var txt = await TryGetAsync(req with { SourceValue = norm }, ct);
            // A stored empty string counts as a miss, so the field is translated again and a new
            // version is written.
            if (!string.IsNullOrEmpty(txt)) return txt!;

            // translate raw string when not HTML
            string translated;
            // Plain text goes straight to the provider. HTML goes to the DOM translator, which
            // calls back with batches of text pieces; these go through the provider's batch method
            // with the same lesson and languages.
            if (!req.IsHtml)
            {
                translated = await _provider.TranslateAsync(
                    lessonUid, norm, req.TransLang, req.SourceLang,
                    ignoreCache: false, forceOpenAi: false, ct);
            }
            else
            {
                // reuse your DOM-safe HTML path
                translated = await _html.TranslateAsync(
                    norm, req.TransLang, req.SourceLang,
                    async batch => await _provider.TranslateBatchAsync(
                        lessonUid, batch, req.TransLang, req.SourceLang,
                        ignoreCache: false, forceOpenAi: false, ct),
                    ct);
            }

            // persist
            await SaveRecordAsync(req, norm, hash, translated, ct);
            return translated;
        }

        public async Task<Dictionary<(string sourceTable, string sourceUid, string sourceField, string transLang, string? sourceKey), string>> GetOrTranslateBatchByKeyAsync(
            string lessonUid,
            IEnumerable<TranslationRequest> reqs,
            CancellationToken ct = default)
        {
            // The tuple leaves out SourceValue, SourceLang and IsHtml, so two results that differ
            // only in those fields map to the same key, and ToDictionary throws on such a
            // collision.
            var kvp = await GetOrTranslateBatchAsync(lessonUid, reqs, ct);
            return kvp.ToDictionary(
                kv => (kv.Key.SourceTable, kv.Key.SourceUid, kv.Key.SourceField, kv.Key.TransLang, kv.Key.SourceKey),
                kv => kv.Value
            );
        }


        // helper: persist translation row
        private async Task SaveRecordAsync(TranslationRequest req, string norm, string hash, string translated, CancellationToken ct = default)
        {
            // New version is the highest existing version plus one, or 1 when none exist: existing
            // versions 1 to 3 give 4. Earlier rows are never updated or removed.
            var latestVersion = await _db.Translations
                .Where(x => x.SourceTable == req.SourceTable && x.SourceUid == req.SourceUid && x.SourceField == req.SourceField && x.TransLang == req.TransLang)
                .Select(x => (int?)x.Version)
                .OrderByDescending(v => v)
                .FirstOrDefaultAsync(ct) ?? 0;

            var rec = new Translation
            {
                SourceTable = req.SourceTable,
                SourceField = req.SourceField,
                SourceUid = req.SourceUid,
                SourceKey = req.SourceKey,
                SourceLang = req.SourceLang,
                TransLang = req.TransLang,
                IsHtml = req.IsHtml,
                SourceValue = norm,
                SourceHash = hash,
                TranslationText = translated,
                AutoTranslated = true,
                IsApproved = false,
                Version = latestVersion + 1,
                Vendor = _provider.Vendor,
                Model = _provider.Model,
                CreatedAt = DateTime.UtcNow,
                UpdatedAt = DateTime.UtcNow
            };
            _db.Translations.Add(rec);
            // Each row is saved at once, so rows saved before a later failure in a batch stay
            // stored.
            await _db.SaveChangesAsync(ct);
        }
        // 3) (Optional) batch overload for less chat overhead
        public async Task<IDictionary<TranslationRequest, string>> GetOrTranslateBatchAsync(
            string lessonUid,
            IEnumerable<TranslationRequest> reqs,
            CancellationToken ct = default)
        {
            // Requests compare by value. This lets the caller's untouched requests key the result,
            // while the normalized copies drive the cache, the grouping and the saving, and the
            // two are matched again at the end.
            var originals = reqs.ToList();
            var list = originals
                .Select(r => r with { SourceValue = Normalize(r.SourceValue) })
                .ToList();

            // Cache starts with the stored hits and gains every new translation, so by the end it
            // maps normalized requests to their text.
            var cache = await TryGetBatchAsync(list, ct);

            // group by (SourceLang, TransLang)
            var groups = list
                .Where(r => !string.IsNullOrWhiteSpace(r.SourceValue))
                .GroupBy(r => (r.SourceLang, r.TransLang));

            // HTML: your DOM pipe handles batching internally, so just call it per item
            var htmlReqs = list
                .Where(r => r.IsHtml && !cache.ContainsKey(r))
                .Where(r => !string.IsNullOrWhiteSpace(r.SourceValue));

            // Each HTML item gets its own DOM pass, one after another. Normalizing and hashing its
            // already normalized text again leaves both values unchanged.
            foreach (var r in htmlReqs)
            {
                var translatedHtml = await _html.TranslateAsync(
                    r.SourceValue!, r.TransLang, r.SourceLang,
                    async batch => await _provider.TranslateBatchAsync(
                        lessonUid, batch, r.TransLang, r.SourceLang,
                        ignoreCache: false, forceOpenAi: false, ct),
                    ct);

                await SaveRecordAsync(r, Normalize(r.SourceValue)!, KeyHelper.Sha256(r.SourceValue!), translatedHtml, ct);
                cache[r] = translatedHtml;
            }

            // Plain text groups
            foreach (var g in groups)
            {
                // Groups hold non-blank requests of both kinds, but the HTML ones are already in
                // the cache, so the filter below passes only plain items.
                ct.ThrowIfCancellationRequested();

                // unresolved plain-text items for this (srcLang, tgtLang)
                var toDo = g.Where(r => !r.IsHtml && !cache.ContainsKey(r)).ToList();
                if (toDo.Count == 0) continue;

                // Build provider batch from SourceValue; remember the request objects at the same indices
                var batchInputs = new List<string>(toDo.Count);
                var batchReqs = new List<TranslationRequest>(toDo.Count);
                // The two lists grow together, so index i in the provider's reply maps back to
                // batchReqs[i].
                foreach (var r in toDo)
                {
                    if (string.IsNullOrWhiteSpace(r.SourceValue)) continue;
                    batchInputs.Add(r.SourceValue!);   // provider gets the actual text
                    batchReqs.Add(r);                  // keep alignment
                }
                if (batchInputs.Count == 0) continue;

                // One provider call per (src,tgt) group
                var translated = await _provider.TranslateBatchAsync(
                    lessonUid, batchInputs, g.Key.TransLang, g.Key.SourceLang,
                    ignoreCache: false, forceOpenAi: false, ct);

                // Persist and hydrate cache (aligned by index)
                for (int i = 0; i < translated.Count; i++)
                {
                    // Results are matched to inputs by position: inputs [A, B, C] come back as
                    // [tA, tB, tC], and tB is saved against B's request.
                    var r = batchReqs[i];
                    var tr = translated[i];
                    var srcText = r.SourceValue!;                         // non-null by construction
                    var norm = Normalize(srcText)!;                        // ok to annotate as non-null
                    var hash = KeyHelper.Sha256(srcText);

                    await SaveRecordAsync(r, norm, hash, tr, ct);
                    cache[r] = tr;
                }
            }
            // Each original is normalized again to rebuild its cache key. Requests with neither a
            // stored row nor a new translation, such as blank ones, are left out of the result.
            var result = new Dictionary<TranslationRequest, string>();
            foreach (var o in originals)
                if (cache.TryGetValue(o with { SourceValue = Normalize(o.SourceValue) }, out var v)) result[o] = v;
            return result;
        }

        /// <summary>
        /// Does no work and always reports 0.
        /// </summary>
        public Task<int> EnsureScopeAsync(string transLang, TranslationScope scope, CancellationToken ct = default)
        {
            // Hook if you later need registry/scope ensuring.
            return Task.FromResult(0);
        }

        /// <summary>
        /// Null becomes empty, CRLF becomes LF and outer whitespace is trimmed: "  Hi\r\nthere "
        /// becomes "Hi\nthere".
        /// </summary>
        private static string Normalize(string? s) => (s ?? "").Replace("\r\n", "\n").Trim();

        // Direct DB lookup: Table + Uid + Field + TransLang, preferring rows whose source hash matches
        private async Task<Dictionary<TranslationRequest, string>> TryGetBatchAsync(List<TranslationRequest> list, CancellationToken ct)
        {
            // Joining the four key fields with '|' lets one Contains test pick all candidate rows
            // in a single query. The rows are read untracked.
            var keys = list.Select(k => $"{k.SourceTable}|{k.SourceUid}|{k.SourceField}|{k.TransLang}").ToHashSet();
            var rows = await _db.Translations.Where(x => keys.Contains(x.SourceTable + "|" + x.SourceUid + "|" + x.SourceField + "|" + x.TransLang))
                .AsNoTracking().ToListAsync(ct);

            var found = new Dictionary<TranslationRequest, string>();
            // we need to find hash of source to compare fingerprint
            var hashMap = list.ToDictionary(r => r, r => KeyHelper.Sha256(r.SourceValue));
            // Unlike TryGetAsync, ties after the hash test go to the highest Version and then the
            // latest UpdatedAt. Rows with empty text count as missing.
            foreach (var r in list)
            {
                var rec = rows.Where(x => x.SourceTable == r.SourceTable && x.SourceUid == r.SourceUid && x.SourceField == r.SourceField &&
                                          x.TransLang == r.TransLang)
                              .OrderByDescending(x => x.SourceHash == hashMap[r])
                              .ThenByDescending(x => x.Version)
                              .ThenByDescending(x => x.UpdatedAt)
                              .FirstOrDefault();
                if (!string.IsNullOrEmpty(rec?.TranslationText))
                    found[r] = rec.TranslationText!;
            }
            return found;
        }
    }

}
