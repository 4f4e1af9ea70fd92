/*
 * Builds an ordered study pipeline for one learning book and steps through it: flashcards, a
 * vocabulary quiz, an optional grammar quiz, then Done. StartForLearningBookAsync must run first;
 * it resets the shared _pipeline and _index state. GetCurrent and MoveNextAsync read that state
 * and move forward without ever going past the final Done step.
 */
using System.Collections.Generic;

namespace RenraVel.Services.Study;

public class StudyRunCoordinator : IStudyRunCoordinator
{
    private readonly ILearningItemLocalService _learningItemService;
    private readonly IGrammarBookReviewService _grammarBookReview;
    private readonly IQuizService _quizService;

    private readonly List<StudyStep> _pipeline;
    /// <summary>
    /// Position in _pipeline. MoveNextAsync keeps it at or below the last index.
    /// </summary>
    private int _index;

    public StudyRunCoordinator(
        ILearningItemLocalService learningItemService,
        IGrammarBookReviewService grammarBookReview,
        IQuizService quizService)
    {
        _learningItemService = learningItemService;
        _grammarBookReview = grammarBookReview;
        _quizService = quizService;

        _pipeline = new();
    }

    public async Task StartForLearningBookAsync(
        string userId,
        string lbUid,
        string langNative,
        CancellationToken ct = default)
    {
        // Clearing and resetting the index lets a new start replace any earlier run instead of
        // appending to it.
        _pipeline.Clear();
        _index = 0;

        var items = await _learningItemService.GetListByUserBookAsync(lbUid, langNative, ct);
        // The flashcard step carries the book UID in its third slot and has no session.
        _pipeline.Add(new StudyStep(StudyStepKind.FlashcardQuiz, null, lbUid));

        // Then the vocabulary quiz on the book's due and new items (a session without questions
        // moves straight on).
        var vocab = await _quizService.CreateSessionFromVocabAsync(userId, items, langNative, "LearningBook", new[] { lbUid }, "Vocab Review", ct);
        _pipeline.Add(new StudyStep(StudyStepKind.VocabQuiz, vocab.SessionUid));

        var grammarSessionUid =
            await _grammarBookReview.BuildForBookAsync(userId, lbUid, 999, 10, ct);

        // A grammar step is added only when a non-empty session UID comes back, so the pipeline
        // holds three or four steps.
        if (!string.IsNullOrEmpty(grammarSessionUid))
            _pipeline.Add(new StudyStep(StudyStepKind.GrammarQuiz, grammarSessionUid));

        _pipeline.Add(new StudyStep(StudyStepKind.Done));
    }

    /// <summary>
    /// With no pipeline built yet, this reports Done. Otherwise it returns the step at the clamped
    /// index.
    /// </summary>
    public StudyStep GetCurrent()
        => _pipeline.Count == 0
            ? new StudyStep(StudyStepKind.Done)
            : _pipeline[Math.Clamp(_index, 0, _pipeline.Count - 1)];

    /// <summary>
    /// For example, with four steps and _index at 3 (Done), the index stays at 3 and Done is
    /// returned again.
    /// </summary>
    public Task<StudyStep> MoveNextAsync(CancellationToken ct = default)
    {
        if (_index < _pipeline.Count - 1)
            _index++;

        return Task.FromResult(GetCurrent());
    }
}
