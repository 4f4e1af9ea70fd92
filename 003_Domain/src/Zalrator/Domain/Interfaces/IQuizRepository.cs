/*
 * Declares the asynchronous storage contract for quizzes. A session is created either from
 * explicit source ids or from a lesson's question bank. Questions are upserted together with their
 * options, and each answer is recorded as an attempt on one question. Bank grammar questions can
 * be read per lesson and copied into a target session. Question and option text can be fetched in
 * bulk by uid.
 */
namespace Zalrator.Domain.Interfaces;

using Zalrator.Domain.Entities;

public interface IQuizRepository
{
    Task<QuizSession> CreateSessionAsync(
        string userId,
        string sourceType,
        IEnumerable<string> sourceIds,
        string? title,
        CancellationToken ct = default);

    Task<QuizQuestion> UpsertQuestionAsync(
        QuizQuestion q,
        IEnumerable<QuizOption> options,
        CancellationToken ct = default);

    Task<List<QuizQuestion>> GetSessionQuestionsAsync(
        string sessionUid,
        CancellationToken ct = default);

    Task<QuizAttempt> AddAttemptAsync(
        string questionUid,
        int selectedIndex,
        bool isCorrect,
        int grade,
        int elapsedMs,
        CancellationToken ct = default);

    Task<QuizSession> CreateSessionFromBankAsync(
        string userId,
        string lessonUid,
        string? title = null,
        CancellationToken ct = default);

    Task<List<QuizQuestion>> GetBankGrammarQuestionsForLessonAsync(
        string lessonUid,
        CancellationToken ct = default);

    Task CopyQuestionsToSessionAsync(
        IEnumerable<QuizQuestion> bankQuestions,
        string targetSessionUid,
        CancellationToken ct = default);

    /// <summary>
    /// Returns a string rather than a session and takes the lesson uids as a concrete List. When
    /// omitted, maxDue is 999 and maxUnseenGroups is 10.
    /// </summary>
    Task<string> BuildForBookAsync(
            string userId,
            string learningBookUid,
            List<string> lessonUids,
            int maxDue = 999,
            int maxUnseenGroups = 10,
            CancellationToken ct = default);

    // ✅ 신규: question_item = question_uid(varchar 36) / option_item = option_uid(CHAR36)
    Task<List<(string QuestionUid, string StemHtml, string ExplanationHtml, string Difficulty, string Direction)>>
        GetQuestionsAsync(IEnumerable<string> questionUids, CancellationToken ct);

    Task<List<(string OptionUid, string QuestionUid, string ContentHtml)>>
        GetOptionsAsync(IEnumerable<string> optionUids, CancellationToken ct);
}
