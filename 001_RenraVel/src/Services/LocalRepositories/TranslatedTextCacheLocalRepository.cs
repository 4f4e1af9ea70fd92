/*
 * Persists translations in the local database under a cache key built from the source text and
 * both language codes. GetAsync returns a hit and also records it, so every hit is a write.
 * SetAsync inserts the entry for a key or overwrites it. Both methods share the single context
 * passed to the constructor and do not open their own.
 */
using Microsoft.EntityFrameworkCore;

using Zalrator.Contracts.Helpers;
using Zalrator.Data;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;

namespace RenraVel.Services.LocalRepositories;

public class TranslatedTextCacheLocalRepository : ITranslatedTextCacheRepository
{
    private readonly LocalDbContext _db;

    public TranslatedTextCacheLocalRepository(LocalDbContext db)
    {
        _db = db;
    }

    public async Task<TranslatedTextCacheItem?> GetAsync(
        string text,
        string from,
        string to,
        CancellationToken ct = default)
    {
        var key = KeyHelper.BuildKey(text, from, to);

        var entity = await _db.TranslatedTextCaches
            .FirstOrDefaultAsync(x => x.CacheKey == key, ct);

        if (entity == null)
            return null;

        // Counting the hit relies on the entity being tracked, which is the default for this
        // query, so the increment and timestamp below are saved.
        entity.HitCount++;
        entity.LastHitAt = DateTime.UtcNow;

        await _db.SaveChangesAsync(ct);

        return new TranslatedTextCacheItem(
            entity.TranslatedText,
            entity.Provider,
            entity.Model,
            entity.UpdatedAt);
    }

    public async Task SetAsync(
        string userId,
        string text,
        string from,
        string to,
        string translated,
        string provider,
        string model,
        CancellationToken ct = default)
    {
        // userId, provider and model are not part of the key, so a second SetAsync for the same
        // text and languages replaces the stored provider and model.
        var key = KeyHelper.BuildKey(text, from, to);
        var now = DateTime.UtcNow;

        var entity = await _db.TranslatedTextCaches
            .FirstOrDefaultAsync(x => x.CacheKey == key, ct);

        if (entity == null)
        {
            // A new entry starts with HitCount 1 and no LastHitAt. An overwrite below increments
            // the count and stamps LastHitAt.
            entity = new TranslatedTextCache
            {
                CacheKey = key,
                FromLang = from,
                ToLang = to,
                SourceText = text,
                TranslatedText = translated,
                Provider = provider,
                Model = model,
                CreatedBy = userId,
                UpdatedBy = userId,
                CreatedAt = now,
                UpdatedAt = now,
                HitCount = 1
            };

            _db.TranslatedTextCaches.Add(entity);
        }
        else
        {
            entity.SourceText = text;
            entity.TranslatedText = translated;
            entity.Provider = provider;
            entity.Model = model;
            entity.UpdatedBy = userId;
            entity.UpdatedAt = now;
            entity.HitCount++;
            entity.LastHitAt = now;
        }

        await _db.SaveChangesAsync(ct);
    }
}
