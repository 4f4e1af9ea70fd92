/*
 * A translation cache keyed by source text plus from and to languages. A write also records the
 * user, and optionally the provider and model. A read returns a nullable item.
 */
using Zalrator.Domain.Entities;
using System.Threading.Tasks;

namespace Zalrator.Domain.Interfaces;

public interface ITranslatedTextCacheRepository
{
    Task<TranslatedTextCacheItem?> GetAsync(string text, string from, string to, CancellationToken ct = default);

    Task SetAsync(
        string userId,
        string text,
        string from,
        string to,
        string translated,
        string? provider,
        string? model,
        CancellationToken ct = default);
}
