using Zalrator.Domain.Entities;

namespace RenraVel.Services
{
    /// <summary>
    /// Stores words and fetches them by spelling, language or lesson item.
    /// </summary>
    public interface IWordService
    {
        /// <summary>
        /// Asynchronously checks whether a specified identity key exists in the database and adds the key if it does not exist.
        /// </summary>
        /// <remarks>This method performs case-insensitive matching when checking for the existence of the
        /// id. If the id does not exist, it is added to the database for future reference.</remarks>
        Task AddAsync(Word word);

        /// <summary>
        /// Batch add.
        /// </summary>
        Task AddWordsAsync(List<Word> words, CancellationToken ct = default);
        
        /// <summary>
        /// Upserts Word rows. Dedup key: Lexeme + Lang + (Form normalized to NFC).
        /// If exists -> UPDATE Definition/Extra; else -> INSERT.
        /// Assumes Item.UID is set by caller.
        /// </summary>
        Task UpsertRangeAsync(IEnumerable<Word> entities, CancellationToken ct = default);
        /// <summary>
        /// Single-word upsert that returns the stored Word.
        /// </summary>
        Task<Word> UpsertAsync(
            Word word,
            CancellationToken ct = default);
        /// <summary>
        /// Asynchronously retrieves all words for the given target language from the database.
        /// </summary>
        /// <returns>A list containing the words stored in the database. The list is empty if no words are found.</returns>
        Task<List<Word>> GetListAsync(string targetLang);
        
        /// <summary>
        /// Returns every match for the spelling, where GetByWordAsync returns one or null.
        /// </summary>
        Task<List<Word>> GetWordsByWordAsync(string word);
        
        /// <summary>
        /// Returns null when no word matches.
        /// </summary>
        Task<Word?> GetByWordAsync(string word);
        
        /// <summary>
        /// Retrieves Word entities from word items by efficiently fetching words in batch.
        /// </summary>
        Task<List<Word>> GetListFromLessonWordItemsAsync(
        List<LessonItem> lessonWords);

        /// <summary>
        /// Matches the lesson items on their lemma instead of the surface form.
        /// </summary>
        Task<List<Word>> GetListFromLessonWordItemsByLemmaAsync(
        List<LessonItem> lessonWords);
    }
}
