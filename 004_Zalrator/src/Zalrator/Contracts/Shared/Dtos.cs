/*
 * Declares immutable records that carry spaced-repetition review state for batch upserts, the keys
 * and time of a synced batch, and flashcard entries paired with their rendered front and back
 * HTML.
 */
using Zalrator.Domain;
using System.ComponentModel.DataAnnotations;

namespace Zalrator.Contracts.Shared;

public record SrsStateUpsertDto(
    string UserId,
    string SourceTable,
    string SourceRootId,
    string SourceId,
    string LexemeKey,
    FlashcardElement PromptMask,
    FlashcardElement AnswerMask,
    double Stability,
    double Difficulty,
    int Reps,
    int Lapses,
    int Interval,
    DateTime? LastReviewedAt,
    DateTime? DueAt,
    FsrsGrade? LastGrade,
    string? FsrsState,
    string? FsrsJson,
    DateTime UpdatedAt
);

public record UpsertBatchResultDto(IReadOnlyList<string> Keys, DateTime SyncedAt);

/// <summary>
/// AudioPath and ImagePath default to null, so callers may leave them out.
/// </summary>
public record FlashcardEntry(
    string Id,
    LessonItemType ItemType,
    string LessonUid,
    string Target,
    string Native,
    string TargetVoice,
    string? AudioPath = null,
    string? ImagePath = null
);

/// <summary>
/// EntryId sits beside Entry, so whoever builds this should keep the two matching.
/// </summary>
public record FlashcardModel(
    string EntryId,
    FlashcardEntry Entry,
    string FrontHtml,
    string BackHtml,
    FlashcardElement Prompt,
    FlashcardElement Answer
);
