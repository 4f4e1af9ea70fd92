/*
 * Lexemes are resolved from a lemma per user and target language, upserted singly or as a range,
 * or listed as changes.
 */
using Zalrator.Domain.Entities;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Zalrator.Domain.Interfaces;

public interface IWordLexemeRepository
{
    /// <summary>
    /// The return type is a nullable Task, so callers must check for null before awaiting.
    /// </summary>
    Task<string>? GetOrCreateAsync(string userId, string langTarget, string lemma, CancellationToken ct);
    Task UpsertAsync(WordLexeme incoming, CancellationToken ct);
    Task UpsertRangeAsync(IEnumerable<WordLexeme> items, CancellationToken ct = default);
    Task<List<WordLexeme>> GetChangedListAsync(string userId, DateTime? since, CancellationToken ct = default);
}
