/*
 * Reads role and category master data from the local database and turns it into localized option
 * lists. The plain getters only filter by language. The option methods project their entity set to
 * Id/Name pairs and hand those queries to one shared core. The core loads English rows,
 * target-language rows and optional fallback-language rows, then asks the translator service for
 * only the ids still lacking a name. It builds one option per English row and reads approval flags
 * from the Translations table for names that came from the translator.
 */
using Zalrator.Contracts.Shared;
using Zalrator.Data;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using RenraVel.Services.Translators;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace RenraVel.Services.LocalRepositories
{
    public class MasterDataLocalRepository : IMasterDataRepository
    {
        private readonly LocalDbContext _db;
        private readonly IAITranslatorService _transferService;

        public MasterDataLocalRepository(LocalDbContext db, IAITranslatorService transferService)
        {
            _db = db;
            _transferService = transferService;
        }

        // =========================
        // 1) Plain getters (без fallback/translate)
        // =========================

        public Task<List<Category>> GetCategoriesByLangAsync(string lang, CancellationToken ct = default)
            => _db.Categories
                .Where(x => x.Lang == lang)
                .ToListAsync(ct);

        /// <summary>
        /// Exact match on Lang with no fallback or translation; a language with no rows yields an
        /// empty list.
        /// </summary>
        public Task<List<Role>> GetRolesByLangAsync(string lang, CancellationToken ct = default)
            => _db.Roles
                .Where(x => x.Lang == lang)
                .ToListAsync(ct);

        // =========================
        // 2) Generic DB-only options (RoleID/Name -> CategoryName)
        // =========================

        public async Task<List<LocalizedOption>> GetRoleOptionsAsync(
            string transLang,
            bool autoTranslateIfMissing = true,
            string[]? fallbackChain = null,
            CancellationToken ct = default)
        {
            // Both queries project to the same anonymous Id/Name shape that the core reads through
            // dynamic casts. The table and field names are reused as translation keys and to look
            // up translation metadata.
            return await GetLocalizedOptionsAsync(
                table: "Role",
                transLang: transLang,
                qBaseEn: _db.Roles
                    .Where(r => r.Lang == "en")
                    .Select(r => new { Id = r.RoleID, Name = r.RoleName }),
                qLocalized: _db.Roles
                    .Where(r => r.Lang == transLang)
                    .Select(r => new { Id = r.RoleID, Name = r.RoleName }),
                qFallbacksFactory: langs => langs.Select(l =>
                    _db.Roles.Where(r => r.Lang == l)
                             .Select(r => new { Id = r.RoleID, Name = r.RoleName })),
                fieldName: nameof(Role.RoleName),
                autoTranslateIfMissing: autoTranslateIfMissing,
                fallbackChain: fallbackChain,
                ct: ct);
        }

        public async Task<List<LocalizedOption>> GetCategoryOptionsAsync(
            string transLang,
            bool autoTranslateIfMissing = true,
            string[]? fallbackChain = null,
            CancellationToken ct = default)
        {
            return await GetLocalizedOptionsAsync(
                table: "Category",
                transLang: transLang,
                qBaseEn: _db.Categories
                    .Where(c => c.Lang == "en")
                    .Select(c => new { Id = c.CategoryID, Name = c.CategoryName }),
                qLocalized: _db.Categories
                    .Where(c => c.Lang == transLang)
                    .Select(c => new { Id = c.CategoryID, Name = c.CategoryName }),
                qFallbacksFactory: langs => langs.Select(l =>
                    _db.Categories.Where(c => c.Lang == l)
                                  .Select(c => new { Id = c.CategoryID, Name = c.CategoryName })),
                fieldName: nameof(Category.CategoryName),
                autoTranslateIfMissing: autoTranslateIfMissing,
                fallbackChain: fallbackChain,
                ct: ct);
        }

        // =========================
        // Common core (and final on-demand translate)
        // =========================

        private async Task<List<LocalizedOption>> GetLocalizedOptionsAsync(
            string table,
            string transLang,
            IQueryable<object> qBaseEn,
            IQueryable<object> qLocalized,
            Func<IEnumerable<string>, IEnumerable<IQueryable<object>>> qFallbacksFactory,
            string fieldName,
            bool autoTranslateIfMissing,
            string[]? fallbackChain,
            CancellationToken ct)
        {
            // 1) base(en) Id <-> Name
            List<dynamic> baseRows = await qBaseEn.ToListAsync(ct);

            // The English rows decide which ids the result contains. The (string) casts need Id
            // and Name to be strings at runtime, and ToDictionary throws if an Id appears twice
            // among the English rows.
            var ids = baseRows.Select(x => (string)x.Id).ToArray();
            var baseDict = baseRows.ToDictionary(x => (string)x.Id, x => (string)x.Name);

            // 2) target language rows for Id <-> Name
            List<dynamic> locRows = await qLocalized.ToListAsync(ct);

            // A duplicate Id among target-language rows also makes ToDictionary throw.
            var locDict = locRows.ToDictionary(x => (string)x.Id, x => (string)x.Name);

            // 3) fallback dicts (optional)
            var chain = fallbackChain is { Length: > 0 } ? fallbackChain : Array.Empty<string>();
            var fallbackDict = new Dictionary<string, string>();

            // Fallback languages are queried only when a chain was given and the target language
            // has fewer entries than the English id list.
            if (locDict.Count < ids.Length && chain.Length > 0)
            {
                // Languages are read in chain order, and the first name found for an id is kept.
                // For example, with the chain ["ru-RU", "ru"], a ru-RU name beats a ru name for
                // the same id.
                foreach (var q in qFallbacksFactory(chain))
                {
                    List<dynamic> rows = await q.ToListAsync(ct);

                    foreach (var row in rows)
                    {
                        var id = (string)row.Id;
                        if (!fallbackDict.ContainsKey(id))
                            fallbackDict[id] = (string)row.Name;
                    }
                }
            }

            // 4) no translations — only for which there are neither loc nor fallback
            var noTranslationIds = ids.Where(id => !locDict.ContainsKey(id) && !fallbackDict.ContainsKey(id)).ToArray();

            // 5) Build register for BatchAsync (en -> N)
            var resultMap = new Dictionary<TranslationRequest, string>();

            // Only ids with neither a target-language nor a fallback name are sent to the
            // translator. When auto-translation is off, resultMap stays empty.
            if (noTranslationIds.Length > 0 && autoTranslateIfMissing)
            {
                var requests = noTranslationIds
                    .Select(id => new TranslationRequest(
                        SourceTable: table,
                        SourceUid: id,
                        SourceField: fieldName,
                        SourceLang: "en",
                        TransLang: transLang,
                        SourceValue: baseDict[id],
                        IsHtml: false));

                // absent in cache -> translate immediately (but only missing)
                var recieved = await _transferService.GetOrTranslateBatchAsync(lessonUid: null, reqs: requests, ct: ct);
                // The translator's reply replaces the empty map only in this branch. Below, each
                // id is found again by matching SourceUid against the request keys.
                resultMap = (recieved as Dictionary<TranslationRequest, string>)!;
            }

            // 6) Hybrid shaping + extract AutoTranslated/IsApproved meta inside this repository
            var result = new List<LocalizedOption>(ids.Length);

            // Each id's name is chosen in this order: target-language row, fallback row,
            // translator result, then the English name.
            foreach (var id in ids)
            {
                string visibleName;

                // The flags stay false unless a translator result is used below. So localized and
                // fallback names are reported as neither machine translated nor approved.
                var autoTranslated = false;
                var isApproved = false;

                if (locDict.TryGetValue(id, out var loc))
                {
                    // localized translation exists, but it may be either manually (IsApproved = 1) or automatically (IsApproved = 0).
                    visibleName = loc;
                }
                else if (fallbackDict.TryGetValue(id, out var fb))
                {
                    // fallback (e.g. ru-RU -> ru -> en) - visible but not approved
                    visibleName = fb;
                }
                else if (autoTranslateIfMissing)
                {
                    // The keys are scanned linearly for the request whose SourceUid equals this
                    // id, once for every id that reaches this branch.
                    var key = resultMap.Keys.FirstOrDefault(k => k.SourceUid == id);

                    if (key is not null && resultMap.TryGetValue(key, out var translated))
                    {
                        visibleName = translated;

                        autoTranslated = true;
                        isApproved = false;

                        // Takes the most recently updated Translations row for this table, id,
                        // field and language, and its stored flags overwrite the defaults. This is
                        // one database query per translated id.
                        var meta = await _db.Translations
                            .Where(x => x.SourceTable == table
                                     && x.SourceUid == id
                                     && x.SourceField == fieldName
                                     && x.TransLang == transLang)
                            .OrderByDescending(x => x.UpdatedAt)
                            .Select(x => new { x.AutoTranslated, x.IsApproved })
                            .FirstOrDefaultAsync(ct);

                        // With no stored row, the defaults set above stand: machine translated,
                        // not approved.
                        if (meta is not null)
                        {
                            autoTranslated = meta.AutoTranslated;
                            isApproved = meta.IsApproved;
                        }
                    }
                    else
                    {
                        // fallback to en
                        visibleName = baseDict[id];
                    }
                }
                else
                {
                    // Without auto-translation, the name comes from the fallback dictionary if
                    // present, otherwise from the English base name.
                    visibleName = fallbackDict.TryGetValue(id, out var fb2) ? fb2 : baseDict[id];
                }

                result.Add(new LocalizedOption(
                    Id: id,
                    DisplayName: visibleName,
                    Lang: transLang,
                    IsMachineTranslated: autoTranslated,
                    IsApproved: isApproved));
            }

            // Every option carries the requested language in Lang, even when its name came from a
            // fallback language or from English.
            return result;
        }
    }
}
