/*
 * Reads and writes Translation rows in the local database, where a row is identified by source
 * table, source field, source uid and target language. Every method opens its own context from the
 * factory and disposes it before returning, so no tracked entity outlives a call. Single-row
 * upserts match by key and overwrite in place. The LessonItem helpers fix the table, and the field
 * to Target or TargetChunks. UpsertRangeAsync merges a batch and keeps whichever side has the
 * later UpdatedAt.
 */
using Microsoft.EntityFrameworkCore;

using Zalrator.Data;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;

namespace RenraVel.Services.LocalRepositories;

public class TranslationLocalRepository : ITranslationRepository
{
    private readonly IDbContextFactory<LocalDbContext> _factory;

    public TranslationLocalRepository(IDbContextFactory<LocalDbContext> factory)
    {
        _factory = factory;
    }

    /// <summary>
    /// On an existing row only the text changes, with UpdatedBy set to "AI", and the other fields
    /// of the passed object are ignored. When no row matches, the passed object itself is inserted
    /// after its UpdatedAt is stamped.
    /// </summary>
    public async Task AddOrUpdateAsync(Translation translation, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);

        var existing = await db.Translations
            .FirstOrDefaultAsync(t =>
                t.SourceTable == translation.SourceTable &&
                t.SourceField == translation.SourceField &&
                t.SourceUid == translation.SourceUid &&
                t.TransLang == translation.TransLang, ct);

        if (existing != null)
        {
            existing.TranslationText = translation.TranslationText;
            existing.UpdatedBy = "AI";
            existing.UpdatedAt = DateTime.UtcNow;
        }
        else
        {
            translation.UpdatedAt = DateTime.UtcNow;
            await db.Translations.AddAsync(translation, ct);
        }

        await db.SaveChangesAsync();
    }

    /// <summary>
    /// Inserts every item as a new row without looking for existing keys.
    /// </summary>
    public async Task AddTranslationsAsync(IEnumerable<Translation> translations, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        db.Translations.AddRange(translations);
        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Upserts the Target translation of one lesson item in the given language.
    /// UpdateNativeChunksAsync below does the same for TargetChunks.
    /// </summary>
    public async Task UpdateNativeAsync(string itemUid, string transLang, string native, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        var existing = await db.Translations.FirstOrDefaultAsync(t =>
            t.SourceTable == "LessonItem" && t.TransLang == transLang && t.SourceField == "Target" && t.SourceUid == itemUid);
        if (existing != null)
        {
            existing.TranslationText = native;
            existing.UpdatedAt = DateTime.UtcNow;
        }
        else
        {
            db.Translations.Add(new Translation
            {
                SourceTable = "LessonItem",
                SourceField = "Target",
                SourceUid = itemUid,
                TransLang = transLang,
                TranslationText = native,
            });
        }
        await db.SaveChangesAsync(ct);
    }

    public async Task UpdateNativeChunksAsync(string itemUid, string transLang, string nativeChunks, CancellationToken ct=default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        var existing = await db.Translations.FirstOrDefaultAsync(t =>
            t.SourceTable == "LessonItem" && t.TransLang == transLang && t.SourceField == "TargetChunks"
            && t.SourceUid == itemUid);
        if (existing != null)
        {
            existing.TranslationText = nativeChunks;
            existing.UpdatedAt = DateTime.UtcNow;
        }
        else
        {
            db.Translations.Add(new Translation
            {
                SourceTable = "LessonItem",
                SourceField = "TargetChunks",
                SourceUid = itemUid,
                TransLang = transLang,
                TranslationText = nativeChunks,
            });
        }
        await db.SaveChangesAsync(ct);
    }

	public async Task AddItemsAsync (List<Translation> trans, CancellationToken ct=default)
    {
        try
        {
            await using var db=await _factory.CreateDbContextAsync(ct);
            await db.Translations.AddRangeAsync(trans);
            await db.SaveChangesAsync(ct);
        }
        catch(Exception)
        {
        }
    }

    /// <summary>
    /// A record struct compares by value, so two keys with the same four strings are equal and find
    /// each other in the dictionary below.
    /// </summary>
    public readonly record struct TranslationBizKey(
       string SourceTable,
       string SourceField,
       string SourceUid,
       string TransLang);

    public async Task UpsertRangeAsync(
	    IEnumerable<Translation> entities,
	    CancellationToken ct = default)
    {
	    await using var db = await _factory.CreateDbContextAsync(ct);

	    var list = entities as List<Translation> ?? entities.ToList();
	    if (list.Count == 0) return;

	    // ToDictionary throws if the batch holds two rows with the same four-part key, so the
	    // input must be unique on that key.
	    var dict = list.ToDictionary(e => new TranslationBizKey(
		    e.SourceTable,
		    e.SourceField,
		    e.SourceUid,
		    e.TransLang
	    ));
	    var sourceTables = list.Select(x => x.SourceTable).Distinct().ToArray();
	    var sourceFields = list.Select(x => x.SourceField).Distinct().ToArray();
	    var sourceUids = list.Select(x => x.SourceUid).Distinct().ToArray();

	    // The filter matches each column on its own, so it can load extra rows, across all
	    // languages. For incoming (LessonItem, Target, u1, ja) and (Lesson, Title, u2, en), it
	    // also loads a stored (Lesson, Target, u1, fr). Exact matching happens in memory through
	    // the dictionary.
	    var existingList = await db.Translations
		    .Where(t =>
			    sourceTables.Contains(t.SourceTable) &&
			    sourceFields.Contains(t.SourceField) &&
			    sourceUids.Contains(t.SourceUid))
		    .ToListAsync(ct);

	    // Rows that already exist are updated; incoming rows with no match are added.
	    foreach (var existing in existingList)
	    {
		    var key = new TranslationBizKey(
			    existing.SourceTable,
			    existing.SourceField,
			    existing.SourceUid,
			    existing.TransLang
		    );

		    // Removing the match even when it is not newer leaves only keys with no stored row in
		    // the dictionary, so an older incoming row is neither applied nor inserted again. With
		    // a stored UpdatedAt of 10:00, an incoming 10:00 is skipped and an incoming 10:05
		    // overwrites. Loaded rows with no incoming match are skipped.
		    if (!dict.Remove(key, out var incoming))
			    continue;

		    // Update if newer only
		    if (incoming.UpdatedAt <= existing.UpdatedAt)
			    continue;

		    // ★キーは更新しない（SourceUid/クラス/フィールド/Lang は変更しない）
		    existing.CreatedAt = incoming.CreatedAt;
		    existing.CreatedBy = incoming.CreatedBy;
		    existing.TranslationText = incoming.TranslationText;
		    existing.UpdatedBy = incoming.UpdatedBy;
		    existing.UpdatedAt = incoming.UpdatedAt;
		    existing.ChangeDescription = incoming.ChangeDescription;

		    // The row is already tracked, and Update marks all its columns as modified for the
		    // save.
		    db.Translations.Update(existing);
	    }

	    db.Translations.AddRange(dict.Values);

	    // Saves when any candidate row was loaded or added, even if none was newer.
	    if (existingList.Count!=0 || dict.Count!=0)
	    {
		    Console.WriteLine("existingList.Count :" + existingList.Count);
		    await db.SaveChangesAsync(ct);
	    }
    }

    /// <summary>
    /// Matches on source table, field and uid. A missing row is inserted, and an existing one is
    /// overwritten only when the incoming UpdatedAt is later.
    /// </summary>
    public async Task UpsertByKeysAsync(Translation entity, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        var existing = await db.Translations
            .FirstOrDefaultAsync(x =>
                x.SourceTable == entity.SourceTable &&
                x.SourceField == entity.SourceField &&
                x.SourceUid == entity.SourceUid, ct);
        if (existing == null)
        {
            await db.Translations.AddAsync(entity, ct);
        }
        else if (entity.UpdatedAt > existing.UpdatedAt)
        {
            // SetValues copies every scalar value of the incoming entity onto the tracked row.
            // UpdatedAt is then replaced with the current time, so the stored value is the local
            // save time, not the incoming one.
            db.Entry(existing).CurrentValues.SetValues(entity);
            existing.UpdatedAt = DateTime.UtcNow;
        }
        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Returns null when the item has no TargetChunks row.
    /// </summary>
    public async Task<string?> GetNativeChunksAsync(string itemUid, CancellationToken ct=default)
    {
        await using var db=await _factory.CreateDbContextAsync(ct);
        var translation=await db.Translations
            .FirstOrDefaultAsync(t => t.SourceTable == "LessonItem" && t.SourceField == "TargetChunks" && t.SourceUid == itemUid, ct);
        return translation?.TranslationText;
    }

    public async Task<Translation?> GetTranslationAsync(string lang, string table, string field, string uid, CancellationToken ct=default)
    {
        await using var db=await _factory.CreateDbContextAsync(ct);
        return await db.Translations.FirstOrDefaultAsync(t =>
            t.SourceTable == table && t.SourceField == field
            && t.SourceUid == uid && t.TransLang == lang, ct);
    }

    /// <summary>
    /// uids: sourceUids
    /// ret: dict[uid] = translationText
    /// </summary>
    public async Task<Dictionary<string, string>> GetTranslationsAsync(
        string transLang, string table, string field, IEnumerable<string> uids, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);

        // A null or empty uid list returns an empty dictionary.
        if (uids == null || !uids.Any())
            return new Dictionary<string, string>();

        var rows = await db.Translations
            .Where(t =>
                t.TransLang == transLang &&
                t.SourceTable == table &&
                t.SourceField == field &&
                uids.Contains(t.SourceUid))
            .ToListAsync(ct);

        // When several rows share a uid, the first in the returned order wins, so each uid maps to
        // one text. Uids with no row are absent from the result.
        return rows
            .GroupBy(t => t.SourceUid)
            .ToDictionary(g => g.Key, g => g.First().TranslationText);
    }

    /// <summary>
    /// Maps each found uid to its row. Uids without a row are absent rather than mapped to null,
    /// and two rows for the same uid make ToDictionaryAsync throw.
    /// </summary>
    public async Task<Dictionary<string, Translation?>> GetTranslationDictAsync(string transLang,
        string sourceTable,
        string sourceField,
        List<string> sourceUids,
        CancellationToken ct=default)
    {
        await using var db=await _factory.CreateDbContextAsync(ct);

        if(sourceUids==null||sourceUids.Count==0)
            return new Dictionary<string, Translation?>();

        return await db.Translations
            .Where(t=>
                t.SourceTable==sourceTable
                &&t.SourceField==sourceField
                &&t.TransLang==transLang
                &&sourceUids.Contains(t.SourceUid))
            .ToDictionaryAsync(t=>t.SourceUid, ct);
    }

    public async Task<List<Translation>> GetChangedListAsync(string userId, DateTime? since, string lessonUid, CancellationToken ct=default)
    {
        return await Task.FromResult(new List<Translation>());
    }
}
