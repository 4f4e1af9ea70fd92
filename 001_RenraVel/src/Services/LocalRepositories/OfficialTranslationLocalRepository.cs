/*
 * Stores per-language translations of a lesson item's Target text and of its TargetChunks text as
 * Translation rows. Each row is found by SourceTable "LessonItem", the item uid, the field name
 * and the language, so the two texts are separate rows for the same item and language. Reads skip
 * tracking and return only the text. Upserts load the row for that key, then either insert one
 * with a fresh uid and creation and update stamps or overwrite its text and update stamps, and
 * save at once. The sync-marking methods stamp an existing row and do nothing when it is missing.
 */
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using Zalrator.Data;
using Microsoft.EntityFrameworkCore;

namespace RenraVel.Services.LocalRepositories
{
    public class OfficialTranslationLocalRepository : IOfficialTranslationRepository
    {
        private readonly LocalDbContext _db;
        public OfficialTranslationLocalRepository(LocalDbContext db) => _db = db;

        /// <summary>
        /// Returns null when no row exists for this item, field and language.
        /// </summary>
        public async Task<string?> GetNativeAsync(string itemUid, string lang, CancellationToken ct = default)
            => await _db.Translations
                .AsNoTracking()
                .Where(t => t.SourceTable == "LessonItem"
                         && t.SourceUid == itemUid
                         && t.SourceField == "Target"
                         && t.TransLang == lang)
                .Select(t => t.TranslationText)
                .FirstOrDefaultAsync(ct);

        /// <summary>
        /// Same lookup as GetNativeAsync, but for the TargetChunks field.
        /// </summary>
        public async Task<string?> GetNativeChunksAsync(string itemUid, string lang, CancellationToken ct = default)
            => await _db.Translations
                .AsNoTracking()
                .Where(t => t.SourceTable == "LessonItem"
                         && t.SourceUid == itemUid
                         && t.SourceField == "TargetChunks"
                         && t.TransLang == lang)
                .Select(t => t.TranslationText)
                .FirstOrDefaultAsync(ct);

        /// <summary>
        /// userId fills the audit columns; lessonUid is used only when a new row is inserted, and
        /// an existing row keeps its LessonUid.
        /// </summary>
        public async Task UpsertNativeAsync(string userId, string lessonUid, string itemUid, string lang, string native, CancellationToken ct = default)
        {
            // One timestamp serves both CreatedAt and UpdatedAt on insert, so a new row starts
            // with the two equal.
            var now = DateTime.UtcNow;

            // Tracked query, so the field changes in the else branch are written by the
            // SaveChangesAsync below.
            var tr = await _db.Translations.FirstOrDefaultAsync(t =>
                t.SourceTable == "LessonItem" &&
                t.SourceUid == itemUid &&
                t.SourceField == "Target" &&
                t.TransLang == lang, ct);

            if (tr == null)
            {
                // A null native is stored as an empty string; SyncedAt is not set, so the new row
                // starts unsynced.
                _db.Translations.Add(new Translation
                {
                    TranslationUid = Guid.NewGuid().ToString(),
                    LessonUid = lessonUid,
                    SourceTable = "LessonItem",
                    SourceUid = itemUid,
                    SourceField = "Target",
                    TransLang = lang,
                    TranslationText = native ?? "",
                    CreatedBy = userId,
                    CreatedAt = now,
                    UpdatedBy = userId,
                    UpdatedAt = now
                });
            }
            else
            {
                // SyncedAt is left as it was; only the text and update stamps change.
                tr.TranslationText = native ?? "";
                tr.UpdatedBy = userId;
                tr.UpdatedAt = now;
            }

            // Each upsert saves on its own, so one call writes exactly one row.
            await _db.SaveChangesAsync(ct);
        }

        /// <summary>
        /// Mirrors UpsertNativeAsync for the TargetChunks row, with the same insert-or-overwrite
        /// steps and null-to-empty rule.
        /// </summary>
        public async Task UpsertNativeChunksAsync(string userId, string lessonUid, string itemUid, string lang, string chunks, CancellationToken ct = default)
        {
            var now = DateTime.UtcNow;

            var tr = await _db.Translations.FirstOrDefaultAsync(t =>
                t.SourceTable == "LessonItem" &&
                t.SourceUid == itemUid &&
                t.SourceField == "TargetChunks" &&
                t.TransLang == lang, ct);

            if (tr == null)
            {
                _db.Translations.Add(new Translation
                {
                    TranslationUid = Guid.NewGuid().ToString(),
                    LessonUid = lessonUid,
                    SourceTable = "LessonItem",
                    SourceUid = itemUid,
                    SourceField = "TargetChunks",
                    TransLang = lang,
                    TranslationText = chunks ?? "",
                    CreatedBy = userId,
                    CreatedAt = now,
                    UpdatedBy = userId,
                    UpdatedAt = now
                });
            }
            else
            {
                tr.TranslationText = chunks ?? "";
                tr.UpdatedBy = userId;
                tr.UpdatedAt = now;
            }

            await _db.SaveChangesAsync(ct);
        }

        /// <summary>
        /// UpdatedAt and SyncedAt both receive syncedAt, so after this call the two are equal; if
        /// no row matches, nothing is saved and no error is raised.
        /// </summary>
        public async Task UpdateNativeSyncedAtAsync(string userId, string itemUid, string lang, DateTime syncedAt, CancellationToken ct = default)
        {
            var tr = await _db.Translations.FirstOrDefaultAsync(t =>
                t.SourceTable == "LessonItem" &&
                t.SourceUid == itemUid &&
                t.SourceField == "Target" &&
                t.TransLang == lang, ct);

            if (tr != null)
            {
                tr.UpdatedBy = userId;
                tr.UpdatedAt = syncedAt;
                tr.SyncedAt = syncedAt;

                await _db.SaveChangesAsync(ct);
            }
        }

        /// <summary>
        /// Same as UpdateNativeSyncedAtAsync, but for the TargetChunks row.
        /// </summary>
        public async Task UpdateNativeChunksSyncedAtAsync(string userId, string itemUid, string lang, DateTime syncedAt, CancellationToken ct = default)
        {
            var tr = await _db.Translations.FirstOrDefaultAsync(t =>
                t.SourceTable == "LessonItem" &&
                t.SourceUid == itemUid &&
                t.SourceField == "TargetChunks" &&
                t.TransLang == lang, ct);

            if (tr != null)
            {
                tr.UpdatedBy = userId;
                tr.UpdatedAt = syncedAt;
                tr.SyncedAt = syncedAt;

                await _db.SaveChangesAsync(ct);
            }
        }
    }
}
