using RenraVel.Services.Study;

public interface IStudyRunCoordinator
{
    // Learning Book 시작 (userId, bookUid, langNative는 엔트리에서 제공)
    Task StartForLearningBookAsync(string userId, string learningBookUid, string langNative, CancellationToken ct = default);

    // 현재 미리보기(소비하지 않음)
    StudyStep GetCurrent();

    // 현재 step을 소비하고 다음 step으로 전환, 다음 미리보기 반환
    Task<StudyStep> MoveNextAsync(CancellationToken ct = default);
}

public enum PronunciationTaskType
{
    /// <summary>
    /// Granularity of a pronunciation task, from single sound up to a whole sentence.
    /// </summary>
    Phoneme,
    Word,
    Sentence
}

public enum StudyStepKind
{
    VocabQuiz,
    FlashcardQuiz,
    GrammarQuiz,
    /// <summary>
    /// Terminal step kind marking the end of a study run.
    /// </summary>
    Done
}
