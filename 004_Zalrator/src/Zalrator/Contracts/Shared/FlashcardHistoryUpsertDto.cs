
/*
 * Positional record for upserting one flashcard history row. It carries identifiers, grade, masks,
 * optional timings and score, the state before and after as JSON strings, the algorithm, and the
 * timestamps.
 */
namespace Zalrator.Contracts.Shared;

public record FlashcardHistoryUpsertDto(
    string HistoryUid,
    string UserId,
    string SourceTable,
    string SourceRootId,
    string SourceId,
    string SessionType,
    FsrsGrade Grade,
    FlashcardElement PromptMask,
    FlashcardElement AnswerMask,
    int? PromptMs,
    int? AnswerMs,
    int? DurationMs,
    double? Score,
    string StateBeforeJson,
    string StateAfterJson,
    string Algorithm,
    string AlgoVersion,
    DateTime CreatedAt,
    DateTime UpdatedAt);
