/*
 * Saves, updates, deletes and searches example sentences through the sentence repository. The
 * single add, update and delete each check by SentenceUid whether the sentence exists first, and
 * return false without writing when that check does not suit the operation. The batch adds skip
 * this check.
 */
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
namespace RenraVel.Services;

/// <summary>
/// WordSentences 服務實作
/// </summary>
public class WordSentenceService : IWordSentenceService
{
    private readonly IWordSentenceRepository _repo;

    public WordSentenceService(IWordSentenceRepository repository)
    {
        _repo = repository;
    }
    #region 新增
    public async Task<bool> AddAsync(WordSentence entity)
    {
        // 防重複
        if (await _repo.ExistsAsync(entity.SentenceUid))
            return false;

        // This is reached only when no sentence with this uid exists yet; true reports that the
        // insert was made.
        await _repo.AddAsync(entity);
        return true;
    }


    public async Task AddSentencesAsync(List<WordSentence> sentences)
    {
        await _repo.AddSentencesAsync(sentences);
    }


    #endregion


    #region 更新
    public async Task<bool> UpdateAsync(WordSentence entity)
    {
        // An unknown uid is refused, so UpdatedAt is stamped, in UTC, only for rows that exist.
        if (!await _repo.ExistsAsync(entity.SentenceUid))
            return false;

        entity.UpdatedAt = DateTime.UtcNow;
        await _repo.UpdateAsync(entity);
        return true;
    }
    #endregion

    public async Task<bool> DeleteAsync(string sentenceUid)
    {
        // Deleting a uid that is not stored returns false and makes no delete call.
        if (!await _repo.ExistsAsync(sentenceUid))
            return false;

        await _repo.DeleteAsync(sentenceUid);
        return true;
    }

    public async Task<List<WordSentence>> SaveGeneratedSentencesAsync(List<WordSentence> sentences)
    {
        // Null or empty input returns a new empty list rather than null, and makes no repository
        // call.
        if (sentences == null || sentences.Count == 0)
            return new List<WordSentence>();

        await _repo.AddSentencesAsync(sentences);

        // The list that comes back is the same object the caller passed in.
        return sentences;
    }







    public async Task<WordSentence?> GetByUidAsync(string sentenceUid)
    {
        return await _repo.GetByUidAsync(sentenceUid);
    }

    public async Task<List<WordSentence>> GetByLanguageAsync(string language)
    {
        return await _repo.GetByLanguageAsync(language);
    }

    public async Task<List<WordSentence>> SearchAsync(string keyword, string? language = null)
    {
        // The language filter is optional, and null is passed on as it is.
        return await _repo.SearchAsync(keyword, language);
    }

    public async Task<List<WordSentence>> GetBySourceAsync(string sourceTable, string sourceId)
    {
        return await _repo.GetBySourceAsync(sourceTable, sourceId);
    }

}
