using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;

namespace RenraVel.Services
{
    /// <summary>
    /// Service for managing quiz sessions and generating unified quiz questions
    /// </summary>
    public interface IQuizService
    {
        /// <summary>
        /// Returns flat tuples for the questions in the id set.
        /// </summary>
        Task<List<(string QuestionUid, string StemHtml, string ExplanationHtml, string Difficulty, string Direction)>> GetQuestionsAsync(
                        IEnumerable<string> questionUids,
                        CancellationToken ct = default);

        /// <summary>
        /// Each option comes with its question uid and its content.
        /// </summary>
        Task<List<(string OptionUid, string QuestionUid, string ContentHtml)>> GetOptionsAsync(
                        IEnumerable<string> optionUids,
                        CancellationToken ct = default);

        /// <summary>
        /// Loads every question mapped to a session.
        /// </summary>
        Task<List<QuizQuestion>> GetSessionQuestionsAsync(
                        string sessionUid,
                        CancellationToken ct = default);


        /// <summary>
        /// Create a quiz session from grammar groups (published groups only).
        /// </summary>
        Task<QuizSession> CreateSessionFromGrammarAsync(
            string userId,
            IEnumerable<GrammarGroup> groups,
            string sourceType,
            IEnumerable<string> sourceIds,
            string? title = null,
            CancellationToken ct = default);

        /// <summary>
        /// This overload adds lessonUid, matching the lesson-bound PublishGrammarTestsAsync
        /// overload.
        /// </summary>
        Task<QuizSession> CreateSessionFromGrammarAsync(
            string userId,
            string lessonUid,
            IEnumerable<GrammarGroup> groups,
            string sourceType,
            IEnumerable<string> sourceIds,
            string? title = null,
            CancellationToken ct = default);

        /// <summary>
        /// Create a quiz session from learning items (vocabulary) + local translations.
        /// </summary>
        Task<QuizSession> CreateSessionFromVocabAsync(
            string userId,
            IEnumerable<LearningItem> items,
            string langNative,
            string? sourceType,
            IEnumerable<string>? sourceIds,
            string? title = null,
            CancellationToken ct = default);

        /// <summary>
        /// Builds the session from questions already in the lesson's bank instead of generating new
        /// ones.
        /// </summary>
        Task<QuizSession> CreateSessionFromBankAsync(string userId, string lessonUid, string? title = null, CancellationToken ct = default);

        /// <summary>
        /// Create a single membership row for an answered question(QuizAttempt)
        /// </summary>
        Task<QuizAttempt?> RecordAttemptAsync(
            string questionUid,
            int selectedIndex,
            bool isCorrect,
            int grade,          // -1..3
            int elapsedMs,
            CancellationToken ct = default);
    }
}
