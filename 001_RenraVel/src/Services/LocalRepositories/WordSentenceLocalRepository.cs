/*
 * Stores and queries WordSentence rows in the local database, creating and disposing a fresh
 * context from the factory for each database operation. Writes are saved immediately. Reads filter
 * by uid, word ids with a language pair, language, source reference or keyword.
 * GetMapByWordIdsAsync and GetListByUidsAsync return untracked entities.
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

public class WordSentenceLocalRepository : IWordSentenceRepository
{
    private readonly IDbContextFactory<LocalDbContext> _factory;

    public WordSentenceLocalRepository(IDbContextFactory<LocalDbContext> factory)
    {
        _factory = factory;
    }

    public async Task AddAsync(WordSentence entity, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        db.WordSentences.Add(entity);
        await db.SaveChangesAsync(ct);
    }

    public async Task AddSentencesAsync(IEnumerable<WordSentence> sentences, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        // The whole batch goes into one save, so a failure on any sentence commits none of them.
        db.WordSentences.AddRange(sentences);
        await db.SaveChangesAsync(ct);
    }

    public async Task UpdateAsync(WordSentence entity, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        // The entity comes from outside this new context, so Update attaches it and marks it for
        // saving with all its columns.
        db.WordSentences.Update(entity);
        await db.SaveChangesAsync(ct);
    }

    public async Task UpsertRangeAsync(List<WordSentence> sentences, CancellationToken ct)
    {
    }
    
    public async Task DeleteAsync(string sentenceUid, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        // Finds by key value. A uid with no row makes the call a no-op, with no save.
        var entity = await db.WordSentences.FindAsync(new object[] { sentenceUid });
        if (entity is not null)
        {
            db.WordSentences.Remove(entity);
            await db.SaveChangesAsync(ct);
        }
    }

    public async Task<bool> ExistsAsync(string sentenceUid, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        return await db.WordSentences.AnyAsync(x => x.SentenceUid == sentenceUid, ct);
    }

    public async Task<List<WordSentence>> GetByWordIdAsync(string wordId, string langTarget, string langNative, CancellationToken ct)
    {
        return await Task.FromResult(new List<WordSentence>());
    }
    
    public async Task<Dictionary<string, List<WordSentence>>> GetMapByWordIdsAsync(List<string> wordIds, string langTarget, string langNative, CancellationToken ct)
    {
        // Null or empty input returns an empty map without opening a context.
        if (wordIds is null || wordIds.Count == 0)
            return new Dictionary<string, List<WordSentence>>();

        await using var db = await _factory.CreateDbContextAsync(ct);

        // Rows must match one of the ids and also both languages, so sentences stored under
        // another language pair are left out.
        var list = await db.WordSentences
            .Where(x => wordIds.Contains(x.WordId))
            .Where(x => x.LangTarget == langTarget && x.LangNative == langNative)
            .AsNoTracking()
            .ToListAsync(ct);

        // Words with no sentences get no key at all rather than an empty list. For example, ids
        // [a, b] where only a has sentences give a map holding just a.
        return list
            .GroupBy(x => x.WordId)
            .ToDictionary(g => g.Key, g => g.ToList());
    }

    public async Task<WordSentence?> GetByUidAsync(string sentenceUid, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        return await db.WordSentences.FirstOrDefaultAsync(x => x.SentenceUid == sentenceUid, ct);
    }
    

    public async Task<List<WordSentence>> GetByLanguageAsync(string langTarget, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        // Results come back oldest first, by CreatedAt.
        return await db.WordSentences
            .Where(x => x.LangTarget == langTarget)
            .OrderBy(x => x.CreatedAt)
            .ToListAsync(ct);
    }

    public async Task<List<WordSentence>> SearchAsync(string keyword, string? langTarget = null, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        var q = db.WordSentences.AsQueryable();

        // A null or empty langTarget searches all languages, and an empty keyword adds no text
        // filter. With both empty, every sentence is returned, newest first.
        if (!string.IsNullOrEmpty(langTarget))
            q = q.Where(x => x.LangTarget == langTarget);

        if (!string.IsNullOrEmpty(keyword))
            q = q.Where(x => x.Sentence.Contains(keyword));

        return await q.OrderByDescending(x => x.CreatedAt).ToListAsync(ct);
    }

    public async Task<List<WordSentence>> GetBySourceAsync(string sourceTable, string sourceId, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        // Both source fields must match, and results come back oldest first.
        return await db.WordSentences
            .Where(x => x.SourceTable == sourceTable && x.SourceId == sourceId)
            .OrderBy(x => x.CreatedAt)
            .ToListAsync(ct);
    }

    public async Task<List<WordSentence>> GetListByUidsAsync(IEnumerable<string> sentenceUids, CancellationToken ct = default)
    {
        await using var db = await _factory.CreateDbContextAsync(ct);
        // Results are untracked, so edits to them need UpdateAsync to be saved.
        return await db.WordSentences.AsNoTracking().Where(s => sentenceUids.Contains(s.SentenceUid)).ToListAsync(ct);
    }
}
