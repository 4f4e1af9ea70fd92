/*
 * Contract for word sentences: add, update and delete calls return bool outcomes, generated
 * sentences are saved and returned as a list, and reads fetch by uid, language, keyword search or
 * source table and id.
 */
using Zalrator.Domain.Entities;

namespace RenraVel.Services
{
    public interface IWordSentenceService
    {
        Task<bool> AddAsync(WordSentence entity);
        Task AddSentencesAsync(List<WordSentence> sentences);

        Task<bool> UpdateAsync(WordSentence entity);
        Task<bool> DeleteAsync(string sentenceUid);

        Task<List<WordSentence>> SaveGeneratedSentencesAsync(List<WordSentence> sentences);

        Task<WordSentence?> GetByUidAsync(string sentenceUid);
        Task<List<WordSentence>> GetByLanguageAsync(string language);
        Task<List<WordSentence>> SearchAsync(string keyword, string? language = null);
        Task<List<WordSentence>> GetBySourceAsync(string sourceTable, string sourceId);
    }
}
