/*
 * Copies translated role and category names for one language from the translation rows into
 * per-language role and category rows. A row is inserted where none exists for that id and
 * language, and its name is overwritten where it differs. Roles are handled first, then
 * categories, with each loop reading matching translations untracked and finding the target row
 * through the tracked context. Every insert and edit stays pending in the one shared context until
 * a single save at the end, while a BackfillReport tallies what was queued.
 */
using Zalrator.Data;
using Zalrator.Domain.Entities;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace RenraVel.Services.Admin
{
    // Summary returned to caller so your UI can show progress/results
    public sealed class BackfillReport
    {
        /// <summary>
        /// Each counter goes up once per translation row queued for insert or rename, before
        /// anything is saved.
        /// </summary>
        public int RolesInserted { get; set; }
        public int RolesUpdated { get; set; }
        public int CategoriesInserted { get; set; }
        public int CategoriesUpdated { get; set; }
        public int Changes { get; set; }

        /// <summary>
        /// With 3 role inserts, 1 role update, 2 category inserts and 0 updates, this gives "Role
        /// +3/~1, Category +2/~0, Total Changes=6".
        /// </summary>
        public override string ToString() =>
            $"Role +{RolesInserted}/~{RolesUpdated}, Category +{CategoriesInserted}/~{CategoriesUpdated}, Total Changes={Changes}";
    }

    public sealed class BackfillLocalizationsService
    {
        private readonly LocalDbContext _db;

        /// <summary>
        /// The context collects every pending change until the single save in
        /// BackfillRoleAndCategoryAsync.
        /// </summary>
        public BackfillLocalizationsService(LocalDbContext db)
        {
            _db = db;
        }

        // The app sends role/category names over the api in English; this method copies the translations
        // for the given language from the translation table into the role and category tables.
        public async Task<BackfillReport> BackfillRoleAndCategoryAsync(
            string transLang,bool onlyApproved = false,CancellationToken ct = default)
        {
            // With onlyApproved false, every translation with non-null text is applied; with true,
            // only approved ones are.
            var report = new BackfillReport();

            // ---- ROLES ----
            var tRoles = await _db.Translations.AsNoTracking()
                .Where(t => t.TransLang == transLang && t.SourceTable == "Role" && t.SourceField == "RoleName" &&
                            t.TranslationText != null && (!onlyApproved || t.IsApproved))
                .ToListAsync(ct);

            foreach (var tr in tRoles)
            {
                var roleId = tr.SourceUid;

                // Does a row already exist for this translation lang?
                var roleForLang = await _db.Roles.FirstOrDefaultAsync(r => r.RoleID == roleId && r.Lang == transLang, ct);
                // A missing row for this id and language becomes a new Role added to the context,
                // while an existing row is tracked, so editing it is enough for the save to write
                // it.
                if (roleForLang is null)
                {
                    await _db.Roles.AsNoTracking().FirstOrDefaultAsync(r => r.RoleID == roleId && r.Lang == "en", ct);

                    _db.Roles.Add(new Role { RoleID = roleId, Lang = transLang, RoleName = tr.TranslationText });
                    report.RolesInserted++;

                }
                else if (roleForLang.RoleName != tr.TranslationText)
                {
                    // Only a differing name is written and counted, so a rerun with unchanged
                    // translations reports zero updates.
                    roleForLang.RoleName = tr.TranslationText;
                    _db.Roles.Update(roleForLang);
                    report.RolesUpdated++;
                }
            }

            // ---- CATEGORIES ----
            var tCats = await _db.Translations.AsNoTracking()
                .Where(t => t.TransLang == transLang && t.SourceTable == "Category" && t.SourceField == "CategoryName" &&
                            t.TranslationText != null && (!onlyApproved || t.IsApproved))
                .ToListAsync(ct);

            foreach (var tr in tCats)
            {
                var catId = tr.SourceUid;
                // Categories follow the same insert-or-rename logic as roles, keyed by CategoryID
                // and the requested language.
                var catForLang = await _db.Categories.FirstOrDefaultAsync(c => c.CategoryID == catId && c.Lang == transLang, ct);
                if (catForLang is null)
                {
                    await _db.Categories.AsNoTracking().FirstOrDefaultAsync(c => c.CategoryID == catId && c.Lang == "en", ct);

                    _db.Categories.Add(new Category { CategoryID = catId, Lang = transLang, CategoryName = tr.TranslationText });
                    report.CategoriesInserted++;
                }
                else if (catForLang.CategoryName != tr.TranslationText)
                {
                    catForLang.CategoryName = tr.TranslationText;
                    _db.Categories.Update(catForLang);
                    report.CategoriesUpdated++;
                }
            }

            // Changes is the sum of the four counters, meaning queued changes, not the row count
            // that SaveChangesAsync returns.
            report.Changes = report.RolesInserted + report.RolesUpdated + report.CategoriesInserted + report.CategoriesUpdated;
            
            // One save commits roles and categories together, so a cancellation or exception
            // before this point writes nothing and returns no report.
            await _db.SaveChangesAsync(ct);
            return report;
        }

    }
}
