/*
 * Stores word forms singly or in lists, lists the forms of a word id, and finds one by inflected
 * form with a nullable result.
 */
using Zalrator.Domain.Entities;

namespace RenraVel.Services
{
    public interface IWordFormService
    {
        Task AddAsync(WordForm wordForm, CancellationToken ct = default);
        Task AddWordFormsAsync(List<WordForm> wordForms, CancellationToken ct = default);
        Task<List<WordForm>> GetFormsByWordIdAsync(string wordId, CancellationToken ct = default);

        Task<WordForm?> FindByInflectedFormAsync(string form, CancellationToken ct = default);
    }
}
