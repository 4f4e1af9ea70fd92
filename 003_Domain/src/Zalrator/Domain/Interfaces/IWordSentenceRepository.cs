/*
 * Stores example sentences tied to words. They are added singly or in bulk, updated, upserted as a
 * list, deleted, and checked for existence by sentence uid. Reads fetch sentences by word id
 * within a target and native language pair, grouped into a map across several word ids, by one uid
 * or a set of uids, or by target language. Sentences can also be found by keyword with an optional
 * language, or by source table and id.
 */
using Zalrator.Domain.Entities;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Zalrator.Domain.Interfaces;

public interface IWordSentenceRepository
{
    Task AddAsync(WordSentence entity, CancellationToken dt = default);
    Task AddSentencesAsync(IEnumerable<WordSentence> sentences, CancellationToken dt = default);
    Task UpdateAsync(WordSentence entity, CancellationToken dt = default);
    /// <summary>
    /// Requires a token named ct, while most other members here name theirs dt and give it a
    /// default.
    /// </summary>
    Task UpsertRangeAsync(List<WordSentence> sentences, CancellationToken ct);
    Task DeleteAsync(string sentenceUid, CancellationToken dt = default);
    Task<bool> ExistsAsync(string sentenceUid, CancellationToken dt = default);
    // 사용자별 word_sentence를 읽는 섹션
    Task<List<WordSentence>> GetByWordIdAsync(string wordId, string langTarget, string langNative, CancellationToken ct);
    Task<Dictionary<string, List<WordSentence>>> GetMapByWordIdsAsync(List<string> wordIds, string langTarget, string langNative, CancellationToken ct);
    Task<WordSentence?> GetByUidAsync(string sentenceUid, CancellationToken dt = default);
    Task<List<WordSentence>> GetByLanguageAsync(string langTarget, CancellationToken dt = default);
    Task<List<WordSentence>> SearchAsync(string keyword, string? langTarget = null, CancellationToken dt = default);
    Task<List<WordSentence>> GetBySourceAsync(string sourceTable, string sourceId, CancellationToken dt = default);
    Task<List<WordSentence>> GetListByUidsAsync(IEnumerable<string> sentenceUids, CancellationToken ct = default);
}
