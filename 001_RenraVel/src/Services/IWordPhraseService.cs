using Zalrator.Domain.Entities;

namespace RenraVel.Services
{
    /// <summary>
    /// Stores phrases linked to words.
    /// </summary>
    public interface IWordPhraseService
    {
        /// <summary>
        /// Asynchronously checks whether a specified identity key exists in the database and adds the key if it does not exist.
        /// </summary>
        /// <remarks>This method performs case-insensitive matching when checking for the existence of the
        /// id. If the id does not exist, it is added to the database for future reference.</remarks>
        Task<WordPhrase> AddAsync(WordPhrase phrase);

        /// <summary>
        /// Batch add.
        /// </summary>
        Task AddPhrasesAsync(List<WordPhrase> phrases);

        /// <summary>
        /// Unlike GetByPhraseAsync below, this matching is scoped by language.
        /// </summary>
        Task<WordPhrase?> GetPhraseAsync(string phraseText, string language);
        
        /// <summary>
        /// Lists the phrases attached to one word.
        /// </summary>
        Task<IEnumerable<WordPhrase>> GetListByWordIdAsync(string wordId);

        /// <summary>
        /// Not scoped by language.
        /// </summary>
        Task<WordPhrase?> GetByPhraseAsync(string phraseText);

        /// <summary>
        /// Maps lesson phrase items to stored phrases.
        /// </summary>
        Task<List<WordPhrase>> GetListFromLessonItemsAsync(
            List<LessonItem> lessonPhrases);

        /// <summary>
        /// Lists phrases for a target language.
        /// </summary>
        Task<List<WordPhrase>> GetListAsync(string targetLang, CancellationToken ct = default);
    }
}
