/*
 * Keeps translations in an in-process MemoryCache under the same key scheme as the database cache,
 * storing only the translated text.
 */
using Microsoft.Extensions.Caching.Memory;

using Zalrator.Contracts.Helpers;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;

namespace RenraVel.Services.LocalRepositories;

public class TranslatedTextMemoryCacheRepository : ITranslatedTextCacheRepository
{
    /// <summary>
    /// SizeLimit counts units, not bytes: with each entry given Size 1, at most 10,000 translations
    /// fit, and every Set must supply a Size or MemoryCache throws.
    /// </summary>
    private readonly MemoryCache _cache = new MemoryCache(new MemoryCacheOptions
    {
        SizeLimit = 10_000
    });

    public Task<TranslatedTextCacheItem?> GetAsync(
        string text,
        string from,
        string to,
        CancellationToken ct = default)
    {
        var key = KeyHelper.BuildKey(text, from, to);

        if (!_cache.TryGetValue(key, out string? cached))
            return Task.FromResult<TranslatedTextCacheItem?>(null);

        // Only the text is cached, so provider and model come back empty and the timestamp is the
        // time of the read.
        return Task.FromResult<TranslatedTextCacheItem?>(
            new TranslatedTextCacheItem(cached, "", "", DateTime.UtcNow));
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
        var key = KeyHelper.BuildKey(text, from, to);

        // userId, provider and model are dropped. Each entry expires 30 days after it was last
        // set.
        _cache.Set(key, translated, new MemoryCacheEntryOptions
        {
            AbsoluteExpirationRelativeToNow = TimeSpan.FromDays(30),
            Size = 1
        });
    }
}
