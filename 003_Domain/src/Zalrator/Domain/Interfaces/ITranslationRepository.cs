/*
 * Stores translations of source fields, addressed by source table, field, source uid and target
 * language. Writers cover whole entities, ranges, keyed upserts, and targeted updates to one
 * item's native text or native chunks in one language. Readers return a single translation,
 * dictionaries built over a set of uids, native chunks by item uid, or changes since a time,
 * optionally narrowed to one lesson.
 */
using Zalrator.Domain.Entities;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Zalrator.Domain.Interfaces;

public interface ITranslationRepository
{
    Task AddOrUpdateAsync(Translation translation, CancellationToken ct = default);
    Task UpdateNativeAsync(string itemUid, string transLang, string native, CancellationToken ct = default);
    Task UpdateNativeChunksAsync(string itemUid, string transLang, string nativeChunks, CancellationToken ct = default);
    Task AddItemsAsync(List<Translation> trans, CancellationToken ct = default);
    Task UpsertRangeAsync(IEnumerable<Translation> entities, CancellationToken ct = default);
    Task UpsertByKeysAsync(Translation entity, CancellationToken ct = default);
    Task<string?> GetNativeChunksAsync(string itemUid, CancellationToken ct = default);
    Task<Translation?> GetTranslationAsync(string table, string field, string uid, string lang, CancellationToken ct = default);
    Task<Dictionary<string, string>> GetTranslationsAsync(string transLang, string table, string field, IEnumerable<string> uids, CancellationToken ct = default);
    Task<Dictionary<string, Translation>> GetTranslationDictAsync(string transLang, string sourceTable, string sourceField, List<string> sourceUids, CancellationToken ct = default);
    Task<List<Translation>> GetChangedListAsync(string userId, DateTime? since, string? lessonUid, CancellationToken ct = default);
}
