using Zalrator.Domain.Entities;

namespace RenraVel.Services
{
    /// <summary>
    /// Contract for AI-backed vocabulary extraction and word-detail generation tied to a lesson.
    /// </summary>
    public interface IAIWordResponsesService
    {
        /// <summary>
        /// Returns null as well as a list, so callers must handle a null result separately from an
        /// empty one; type selects words or phrases, and excludeTerms lists terms the result should
        /// leave out.
        /// </summary>
        Task<List<LessonItem>?> ExtractLessonNewWordsAsync(
            string lessonUid,
            List<LessonItem> sentenceItems,
            string langTarget,
            string langNative,
            LessonItemType type,                       // Word | Phrase
            int count,
            string ownerId,
            string userId,
            IEnumerable<string>? excludeTerms = null,
            string model = "gpt-4o-mini",
            double temperature = 0.2,
            TimeSpan? timeout = null,
            CancellationToken ct = default);

        /// <summary>
        /// Takes another IAIWordResponsesService as svc, so a caller can pass the instance that
        /// does the per-round work; desiredCount is the target, maxRounds (3 by default) caps the
        /// attempts, and the returned list may hold fewer than desiredCount.
        /// </summary>
        Task<List<LessonItem>> GenerateWordsUntilAsync(
            IAIWordResponsesService svc,
            string lessonUid,
            List<LessonItem> sentenceItems,
            string langTarget,
            string langNative,
            int desiredCount,
            string ownerId,
            string userId,
            HashSet<string> exclude,
            string model = "gpt-4o-mini",
            int maxRounds = 3,
            CancellationToken ct = default);

        /// <summary>
        /// Generates detailed information for a list of lesson words with specified required fields,
        /// adapted for a specific language level and translated into the user's native language.
        /// </summary>
        /// <param name="lessonWords">The collection of lesson words that need detailed information.</param>
        /// <param name="langTarget">The target language code (e.g., "es", "en", "ja", "ms").</param>
        /// <param name="langNative">The user's native language code for translations.</param>
        /// <param name="fields">List of field names that must be included in the Word.Extra dictionary.</param>
        /// <param name="model">The AI model to use for generation.</param>
        /// <param name="ct">Cancellation token.</param>
        /// <returns>A list of Word objects with detailed information.</returns>
        Task<List<Word>> GenerateWordsInfoAsync(
            string lessonUid,
            List<LessonItem> lessonWords,
            string langTarget,
            string langNative,
            List<string> fields,        
            string model,
            CancellationToken ct = default);

        /// <summary>
        /// Generates detailed information for a single lesson word with specified required fields,
        /// adapted for a specific language level and translated into the user's native language.
        /// </summary>
        /// <param name="lessonWord">The lesson word that needs detailed information.</param>
        /// <param name="langTarget">The target language code (e.g., "es", "en", "ja", "ms").</param>
        /// <param name="langNative">The user's native language code for translations.</param>
        /// <param name="fields">List of field names that must be included in the Word.Extra dictionary.</param>
        /// <param name="model">The AI model to use for generation.</param>
        /// <param name="ct">Cancellation token.</param>
        /// <returns>A Word object with detailed information.</returns>
        Task<Word> GenerateWordInfoAsync(
            string lessonUid,
            LessonItem lessonWord,
            string langTarget,
            string langNative,
            List<string> fields,         // ["etymology","synonyms","phrases"]
            string model,
            CancellationToken ct = default);
    }
}
