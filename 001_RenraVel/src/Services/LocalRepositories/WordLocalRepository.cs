/*
 * Reads and writes Word rows in the local database. Most public methods create their own
 * short-lived context from the injected factory and dispose it on return, so calls share no
 * tracked state. There are two update paths. UpsertRangeAsync matches a batch by WordId and
 * replaces whole records. UpsertAsync handles a single word and keeps stored values wherever the
 * incoming nullable text fields are null. Lookups filter by id, lemma or language, and
 * GetListByIdsAsync and GetListByLemmasAsync return untracked entities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zalrator.Data;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace RenraVel.Services.LocalRepositories;

public class WordLocalRepository : IWordRepository
{
    /// <summary>
    /// Holding a factory rather than one context means the methods that touch the database each
    /// build and dispose their own LocalDbContext, so the repository keeps no entity state between
    /// calls.
    /// </summary>
    private readonly IDbContextFactory<LocalDbContext> _factory;

    public WordLocalRepository(IDbContextFactory<LocalDbContext> factory)
    {
        _factory = factory;
    }

    public async Task AddWordAsync(Word word, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);

        db.Words.Add(word);
        await db.SaveChangesAsync(ct);
    }

    public async Task AddWordsAsync(IEnumerable<Word> words, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);

        // UpsertRangeAsync writes the rows through its own context and save, so the context opened
        // above records no changes of its own.
        await UpsertRangeAsync(words);
        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Inserts or replaces a batch of words keyed by WordId and commits all of them in one save.
    /// </summary>
    public async Task UpsertRangeAsync(IEnumerable<Word> entities, CancellationToken ct = default)
    {
        if (entities is null)
            return;

        // Reuses the caller's list when one is passed, so the sequence is not enumerated twice.
        var list = entities as List<Word> ?? entities.ToList();
        if (list.Count == 0)
            return;

        await using var db = await _factory.CreateDbContextAsync(ct);

        // 기존 row 조회
        var uids = list
            .Where(e => e is not null && !string.IsNullOrWhiteSpace(e.WordId))
            .Select(e => e.WordId)
            .Distinct()
            .ToArray();

        var existingMap = new Dictionary<string, Word>();
        // Blank or null ids never reach the query. With none left, the map stays empty and every
        // entry goes to the insert branch.
        if (uids.Length > 0)
        {
            var existingList = await db.Words
                .Where(x => uids.Contains(x.WordId))
                .AsNoTracking()
                .ToListAsync(ct);

            // Grouping ignores case, so that ToDictionary does not throw on two rows whose ids
            // differ only in case. Each group keeps its newest UpdatedAt. For example, stored "ab"
            // at 10:00 and "AB" at 11:00 leave only the 11:00 row, and an incoming "Ab" then
            // updates that row.
            existingMap = existingList
                .GroupBy(x => x.WordId, StringComparer.OrdinalIgnoreCase)
                .Select(g =>
                {
                    return g.OrderByDescending(x => x.UpdatedAt).First();
                })
                .ToDictionary(x => x.WordId, StringComparer.OrdinalIgnoreCase);
        }

        foreach (var e in list)
        {
            // On a match, every copied field, CreatedAt included, takes the incoming value even
            // when it is null or default. LexemeId, LangTarget, LangNative, Level, SenseIndex and
            // Source are not copied and keep their stored values.
            if (!string.IsNullOrWhiteSpace(e.WordId) &&
                existingMap.TryGetValue(e.WordId, out var exists))
            {
                exists.WordId = e.WordId;
                exists.Lemma = e.Lemma;
                exists.IPA = e.IPA;
                exists.IPA2 = e.IPA2;
                exists.IPA3 = e.IPA3;
                exists.PartOfSpeech = e.PartOfSpeech;
                exists.Definition = e.Definition;
                exists.NativeMeaning = e.NativeMeaning;
                exists.Example = e.Example;
                exists.ExampleTranslated = e.ExampleTranslated;
                exists.LookupJson = e.LookupJson;
                exists.ImageKeyword = e.ImageKeyword;
                exists.ImagePath = e.ImagePath;
                exists.Provider = e.Provider;
                exists.Confidence = e.Confidence;
                exists.IsVerified = e.IsVerified;
                exists.CreatedAt = e.CreatedAt;
                exists.CreatedBy = e.CreatedBy;
                exists.UpdatedAt = e.UpdatedAt;
                exists.UpdatedBy = e.UpdatedBy;
                exists.SyncedAt = e.SyncedAt;

                // Sanitizing runs after the copy, so it acts on the incoming LookupJson.
                LookupInternalFieldPolicy.SanitizeWordLookupJson(exists);

                // The row was loaded with AsNoTracking, so Update attaches it and marks every
                // property modified, which writes all columns.
                db.Words.Update(exists);
            }
            
            else
            {
                // With no match, a default CreatedAt becomes the current UTC time. This also
                // changes the caller's own object, and CloneForInsert then copies the new value.
                e.CreatedAt = e.CreatedAt == default ? DateTime.UtcNow : e.CreatedAt;
                
                // A new instance is added, so the caller's object is never attached to this
                // context.
                await db.Words.AddAsync(CloneForInsert(e));
            }
        }

        // A single save commits every update and insert of the batch together.
        await db.SaveChangesAsync();
    }

    /// <summary>
    /// Builds a fresh entity for insertion. CreatedAt, UpdatedAt, Confidence and ImageKeyword are
    /// copied along with the other fields.
    /// </summary>
    private static Word CloneForInsert(Word e)
    {
        return new Word
        {
            WordId = e.WordId,
            LexemeId = e.LexemeId,
            LangTarget = e.LangTarget,
            LangNative = e.LangNative,
            Level = e.Level,
            Lemma = e.Lemma,
            SenseIndex = e.SenseIndex,
            Source = e.Source,
            PartOfSpeech = e.PartOfSpeech,
            Definition = e.Definition,
            NativeMeaning = e.NativeMeaning,
            Example = e.Example ?? e.Example,
            ExampleTranslated = e.ExampleTranslated,
            IPA = e.IPA,
            IPA2 = e.IPA2,
            IPA3 = e.IPA3,
            LookupJson = e.LookupJson,
            ImageKeyword = e.ImageKeyword,
            ImagePath = e.ImagePath,
            Provider = e.Provider,
            Confidence = e.Confidence,
            IsVerified = e.IsVerified,
            CreatedAt = e.CreatedAt,
            CreatedBy = e.CreatedBy,
            UpdatedAt = e.UpdatedAt,
            UpdatedBy = e.UpdatedBy,
            SyncedAt = e.SyncedAt
        };
    }

    /// <summary>
    /// Matches one word by exact WordId and returns either the tracked existing entity or the
    /// caller's newly added instance.
    /// </summary>
    public async Task<Word> UpsertAsync(Word word, CancellationToken ct)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        var existing = await db.Words.FirstOrDefaultAsync(x => x.WordId == word.WordId, ct);

        if (existing is not null)
        {
            // Lemma, Confidence, PartOfSpeech, Definition, NativeMeaning, ImagePath and IsVerified
            // are overwritten as given, nulls included. The fields using ?? keep their stored
            // value when the incoming one is null.
            existing.Lemma = word.Lemma;
            existing.Confidence = word.Confidence;
            existing.PartOfSpeech = word.PartOfSpeech;
            existing.Definition = word.Definition;
            existing.NativeMeaning = word.NativeMeaning;
            existing.Example = word.Example ?? existing.Example;
            existing.ExampleTranslated = word.ExampleTranslated ?? existing.ExampleTranslated;
            existing.IPA = word.IPA ?? existing.IPA;
            existing.IPA2 = word.IPA2 ?? existing.IPA2;
            existing.IPA3 = word.IPA3 ?? existing.IPA3;
            existing.LookupJson = word.LookupJson ?? existing.LookupJson;
            existing.ImagePath = word.ImagePath;
            existing.IsVerified = word.IsVerified;

            // UpdatedAt always becomes the current time, ignoring the caller's value. Because the
            // entity is tracked, SaveChanges writes only the columns that changed.
            existing.UpdatedAt = DateTime.UtcNow;
            existing.UpdatedBy = word.UpdatedBy;

            await db.SaveChangesAsync(ct);
            return existing;
        }

        // On insert, CreatedAt and UpdatedAt get the same instant, overwriting whatever the caller
        // set.
        word.CreatedAt = DateTime.UtcNow;
        word.UpdatedAt = word.CreatedAt;
        db.Words.Add(word);
        await db.SaveChangesAsync(ct);
        return word;
    }

    public async Task<Word?> GetByIdAsync(string wordId, CancellationToken ct)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        return await db.Words.FirstOrDefaultAsync(t => t.WordId == wordId, ct);
    }

    public async Task<List<Word>> GetByIdsAsync(IEnumerable<string> wordIds, CancellationToken ct)
    {
        return new List<Word>();
    }

    public async Task<List<Word>> GetListByLemmaAsync(string langTarget, string langNative, string lemma, CancellationToken ct)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        // All three values must match exactly, and a lemma can return several rows.
        return await db.Words
            .Where(t => t.LangTarget == langTarget && t.LangNative == langNative && t.Lemma == lemma)
            .ToListAsync(ct);
    }

    public async Task<List<Word>> GetListAsync(string targetLang, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        return await db.Words.Where(w => w.LangTarget == targetLang).ToListAsync(ct);
    }

    public async Task<List<Word>> GetListByWordAsync(string word, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        // Both sides are lowered, so this is a case-insensitive substring match. For example,
        // "run" also matches "Running".
        return await db.Words.Where(w => w.Lemma.ToLower().Contains(word.ToLower())).ToListAsync();
    }

    public async Task<Word?> GetByLemmaAsync(string word, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        // The substring filter only narrows the candidates, and the FirstOrDefaultAsync predicate
        // then requires an exact, case-sensitive Lemma. With no ordering, which of several exact
        // matches comes back is not fixed.
        return await db.Words.Where(w => w.Lemma.ToLower().Contains(word.ToLower()))
            .FirstOrDefaultAsync(w => w.Lemma == word);
    }

    public async Task<List<Word>> GetListByIdsAsync(IEnumerable<string> wordIds, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        // Results are untracked, so changes to them are saved only if they are reattached, as
        // UpsertRangeAsync does with Update.
        return await db.Words.AsNoTracking().Where(w => wordIds.Contains(w.WordId)).ToListAsync(ct);
    }

    public async Task<List<Word>> GetListByLemmasAsync(IEnumerable<string> lemmas, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        // Lemmas must match exactly, and every sense of each listed lemma comes back untracked.
        return await db.Words.AsNoTracking()
            .Where(w => lemmas.Contains(w.Lemma))
            .ToListAsync(ct);
    }
    
    public async Task<List<Word>> GetChangedListAsync(string userId, DateTime? since, CancellationToken ct = default)
    {
        return await Task.FromResult(new List<Word>());
    }
}
