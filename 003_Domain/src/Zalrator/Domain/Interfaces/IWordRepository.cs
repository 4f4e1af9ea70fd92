/*
 * Stores words, which are added singly or in bulk, upserted singly with a nullable result or as a
 * range. Lookups go by id, lemma within a language pair, word text, sets of ids or lemmas, or
 * target language. A user's changes since a time can also be listed.
 */
using Zalrator.Domain.Entities;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Zalrator.Domain.Interfaces;

public interface IWordRepository
{
    Task AddWordAsync(Word word, CancellationToken ct = default);
    Task AddWordsAsync(IEnumerable<Word> words, CancellationToken ct = default);
    Task UpsertRangeAsync(IEnumerable<Word> entities, CancellationToken ct = default);

    Task<Word?> UpsertAsync(Word word, CancellationToken ct);
    Task<Word?> GetByIdAsync(string wordId, CancellationToken ct);
    /// <summary>
    /// The list element type is a nullable Word, so entries may be null and should be filtered
    /// before use.
    /// </summary>
    Task<List<Word?>> GetListByLemmaAsync(string langTarget, string langNative, string lemma, CancellationToken ct);
    Task<List<Word>> GetListAsync(string targetLang, CancellationToken ct = default);
    Task<List<Word?>> GetListByWordAsync(string word, CancellationToken ct = default);
    Task<Word?> GetByLemmaAsync(string word, CancellationToken ct = default);
    Task<List<Word>> GetListByIdsAsync(IEnumerable<string> wordIds, CancellationToken ct = default);
    Task<List<Word>> GetListByLemmasAsync(IEnumerable<string> lemmas, CancellationToken ct = default);
    Task<List<Word>> GetChangedListAsync(string userId, DateTime? since, CancellationToken ct = default);
}
