/*
 * Adds word phrases and looks them up through the phrase repository, by text, by word id, by a set
 * of ids or by target language. Lesson items are turned into phrase records by collecting their
 * source ids and fetching those phrases.
 */
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using RenraVel.Models;

namespace RenraVel.Services;

/// <summary>
/// 詞組服務實作
/// </summary>
public class WordPhraseService : IWordPhraseService
{
    private readonly IWordPhraseRepository _repo;
    private readonly ILessonItemRepository _itemRepo;

    public WordPhraseService(
        IWordPhraseRepository repository,
        ILessonItemRepository itemRepo)
    {
        _repo = repository;
        _itemRepo = itemRepo;

    }


    public async Task<WordPhrase> AddAsync(WordPhrase phrase)
    {
        await _repo.AddAsync(phrase);
        // The same instance that was passed in is returned once the repository add has completed.
        return phrase;
    }

    public async Task AddPhrasesAsync(List<WordPhrase> phrases)
    {
        await _repo.AddPhrasesAsync(phrases);
        return;
    }

    public async Task<WordPhrase?> GetPhraseAsync(string phraseText, string language)
    {
        // The repository takes language first, then text. Only the first match is returned, and an
        // empty list gives null.
        var list = await _repo.GetListByPhraseTextAsync(language, phraseText);

        return list.FirstOrDefault();
    }

    public async Task<IEnumerable<WordPhrase>> GetListByWordIdAsync(string wordId)
    {
        var list = await _repo.GetListByWordIdAsync(wordId);
        return list;
    }

    public async Task<WordPhrase?> GetByPhraseAsync(string phraseText)
    {
        // This lookup filters by text only, with no language, unlike GetPhraseAsync.
        return await _repo.GetByPhraseTextAsync(phraseText);
    }

    public async Task<List<WordPhrase>> GetListFromLessonItemsAsync(List<LessonItem> lessonPhrases)
    {
        // Duplicate source ids across lesson items are collapsed first, so two items pointing at
        // one phrase yield a single id in the lookup.
        var Ids = lessonPhrases.Select(i => i.SourceId).Distinct();
        var list = await _repo.GetListByIdsAsync(Ids);
        return list;
    }

    public async Task<List<WordPhrase>> GetListAsync(
       string targetLang, CancellationToken ct = default)
    {
        return await _repo.GetListAsync(targetLang, ct);
    }


}
