using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;

namespace RenraVel.Services
{
    /// <summary>
    /// Handles generating and managing quiz questions (QuizQuestion + QuizOption)
    /// from lesson/vocabulary data and saving them to the database.
    /// </summary>
    public interface IQuizQuestionService
    {
        /// <summary>
        /// This overload has no lessonUid, so the published questions are not bound to a lesson.
        /// </summary>
        Task<List<QuizQuestion>> PublishGrammarTestsAsync(System.Collections.Generic.IEnumerable<GrammarGroup> groups, string sessionUid = null, CancellationToken ct = default);

        /// <summary>
        /// Binds the questions to lessonUid, which lets GetBankGrammarQuestionsForLessonAsync find
        /// them later.
        /// </summary>
        Task<List<QuizQuestion>> PublishGrammarTestsAsync(
            System.Collections.Generic.IEnumerable<GrammarGroup> groups,
            string lessonUid,
            string? sessionUid = null,
            CancellationToken ct = default);

        /// <summary>
        /// langNative supplies the text of the answer options; a null sessionUid leaves the
        /// questions out of any session.
        /// </summary>
        Task<List<QuizQuestion>> GenerateVocabTestsAsync(
            List<LearningItem> items,
            string langNative,
            string? sessionUid = null,
            CancellationToken ct = default);

        /// <summary>
        /// Get existing grammar questions from the quiz bank for a lesson.
        /// These are the original questions created during "PublishGrammarTestsAsync".
        /// </summary>
        Task<List<QuizQuestion>> GetBankGrammarQuestionsForLessonAsync(
            string lessonUid,
            CancellationToken ct = default);

        /// <summary>
        /// Copy existing questions to a new session (creates new UIDs, same content).
        /// This ensures the quiz bank stays intact and sessions are independent.
        /// </summary>
        Task CopyQuestionsToSessionAsync(
            IEnumerable<QuizQuestion> bankQuestions,
            string targetSessionUid,
            CancellationToken ct = default);

        /// <summary>
        /// Generate questions from a LearningBook and save them to the database
        /// </summary>
        /// <param name="lbUid">Learning book UID</param>
        /// <param name="langNative">Native language code</param>
        /// <param name="ct">Cancellation token</param>
        Task<IEnumerable<QuizQuestion>> GenerateAsync(
            string lbUid,
            string langNative,
            CancellationToken ct = default);

        /// <summary>
        /// Generate questions from specific LearningItem UIDs and save them to the database
        /// </summary>
        /// <param name="liUids">List of LearningItem UIDs to generate questions from</param>
        /// <param name="itemPool">Pool of available LearningItems to select distractors from (can include items not in liUids)</param>
        /// <param name="langNative">Native language code</param>
        /// <param name="ct">Cancellation token</param>
        Task<IEnumerable<QuizQuestion>> GenerateAsync(
            IEnumerable<string> liUids,
            IEnumerable<LearningItem> itemPool,
            string langNative,
            CancellationToken ct = default);
    }
}
