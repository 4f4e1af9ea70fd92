/*
 * Adds, upserts and looks up vocabulary words through the word repository, and resolves lesson
 * word items to their Word records either by source id or by lemma. Only the single AddAsync
 * stamps the session user as creator and updater; the batch and upsert paths pass entities through
 * unchanged.
 */
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using RenraVel.Models;

namespace RenraVel.Services;

/// <summary>
/// 詞彙服務
/// 新增／防重複／搜尋單字主體
/// </summary>
public class WordService : IWordService
{
    private readonly IWordRepository _repo;
    private readonly ILessonItemRepository _itemRepo;

    public WordService(
        IWordRepository wordRepo, ILessonItemRepository itemRepo)
    {
        _repo = wordRepo;
        _itemRepo = itemRepo;
    }

    public async Task AddAsync(Word word)
    {
        // The id is read from the session singleton at call time and written into the entity
        // before it is added.
        var userId = UserSession.Instance.UserId;
        word.CreatedBy = userId;
        word.UpdatedBy = userId;
       
        await _repo.AddWordAsync(word);
        return;
    }

    public async Task AddWordsAsync(List<Word> words,CancellationToken ct=default)
    {
        // Unlike AddAsync, this does not fill CreatedBy or UpdatedBy.
        await _repo.AddWordsAsync(words,ct);
        return;
    }

    public async Task UpsertRangeAsync(IEnumerable<Word> entities, CancellationToken ct = default) {
        await _repo.UpsertRangeAsync(entities, ct);
    }

    public async Task<Word> UpsertAsync(Word word, CancellationToken ct = default) {
        // The Word that the repository returns is handed back, not the argument.
        return await _repo.UpsertAsync(word, ct);
    }

    public async Task<List<Word>> GetListAsync(
       string targetLang)
    {
        return await _repo.GetListAsync(targetLang);
    }


    public async Task<List<Word>> GetWordsByWordAsync(string word)
    {
        var list = await _repo.GetListByWordAsync(word);
        
        return list;
    }

    public async Task<Word> GetByWordAsync(string lemma)
    {
        var data = await _repo.GetByLemmaAsync(lemma);
        return data;
    }

    public async Task<List<Word>> GetListFromLessonWordItemsAsync(List<LessonItem> lessonWords)
    {
        // Distinct collapses lesson items that share a source id, so three items with ids A, A and
        // B query for A and B only.
        var Ids = lessonWords.Select(i => i.SourceId).Distinct();
        var list = await _repo.GetListByIdsAsync(Ids);
        return list;
    }

    public async Task<List<Word>> GetListFromLessonWordItemsByLemmaAsync(List<LessonItem> lessonWords)
    {
        // This works like the id-based lookup but is keyed by each lesson item's Lemma, with
        // duplicate lemmas collapsed the same way.
        var Ids = lessonWords.Select(i => i.Lemma).Distinct();
        var list = await _repo.GetListByLemmasAsync(Ids);
        return list;
    }


}
