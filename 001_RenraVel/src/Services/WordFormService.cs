/*
 * Forwards word-form adds, bulk upserts and lookups by word id or by inflected form to the
 * word-form repository, returning its results unchanged.
 */
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
namespace RenraVel.Services;
public class WordFormService : IWordFormService {
    private readonly IWordFormRepository _repo;
    public WordFormService(IWordFormRepository repo) {
        _repo = repo;
    }
    public Task AddAsync(WordForm wordForm, CancellationToken ct = default) {
        // The repository's task is returned directly rather than awaited.
        return _repo.AddAsync(wordForm);
    }

    public async Task AddWordFormsAsync(List<WordForm> wordForms, CancellationToken ct = default) {
        // The bulk path calls the repository's upsert, while AddAsync calls its plain add.
        await _repo.UpsertRangeAsync(wordForms);
    }

    /// <summary>
    /// 取得同一個 WordUid 的形態列表（my/es 通用）
    /// </summary>
    public async Task<List<WordForm>> GetFormsByWordIdAsync(string wordId, CancellationToken ct=default) {
        return await _repo.GetByWordIdAsync(wordId);
    }


    /// <summary>
    /// 查詢形態是否已存在（任一語言）
    /// </summary>
    public async Task<WordForm?> FindByInflectedFormAsync(string form, CancellationToken ct = default) {
        // The nullable result is passed through as the repository returns it.
        return await _repo.GetByInflectedFormAsync(form);
    }
}
