/*
 * Phrases linked to words are added singly or in bulk. They are looked up by id, exact text, word
 * id, language plus text, a set of ids, or target language. Only the last two lookups accept a
 * cancellation token.
 */
using Zalrator.Domain.Entities;
using System.Collections.Generic;
using System.Threading.Tasks;
using static Zalrator.Domain.Entities.Word;

namespace Zalrator.Domain.Interfaces;

public interface IWordPhraseRepository
{
    Task AddAsync(WordPhrase phrase);
    Task AddPhrasesAsync(IEnumerable<WordPhrase> phrases);
    Task<WordPhrase?> GetByIdAsync(string phraseId);
    Task<WordPhrase?> GetByPhraseTextAsync(string phraseText);
    Task<IEnumerable<WordPhrase>> GetListByWordIdAsync(string wordId);
    Task<IEnumerable<WordPhrase>> GetListByPhraseTextAsync(string language, string phraseText);
    Task<List<WordPhrase>> GetListByIdsAsync(IEnumerable<string> phraseIds, CancellationToken ct = default);
    Task<List<WordPhrase>> GetListAsync(string langTarget, CancellationToken ct = default);
}
