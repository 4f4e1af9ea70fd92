/*
 * Converts flashcard review history and spaced-repetition state between domain entities and their
 * upsert DTOs, with one ToDto and one ToClass per type. Every mapping copies fields one to one,
 * with no validation, conversion or defaulting, so nulls and out-of-range values pass straight
 * through. ToDto builds positional records, while ToClass fills a new entity through object
 * initializers. A property left out of an initializer keeps whatever the entity's constructor
 * gives it.
 */
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;

namespace Zalrator.Contracts.Extensions;

public static class FlashcardExtension
{
    /// <summary>
    /// The DTO is built positionally, so the arguments must stay in the record's parameter order.
    /// The trailing comments name each slot. Swapping two same-typed values, such as PromptMs and
    /// AnswerMs, would still compile and would silently exchange the data. The SrsState ToDto below
    /// follows the same positional pattern.
    /// </summary>
    public static FlashcardHistoryUpsertDto ToDto(this FlashcardHistory h) =>
        new(
            h.HistoryUid,               // HistoryUid
            h.UserId,                   // UserId
            h.SourceTable,              // SourceTable
            h.SourceRootId,             // SourceRootId
            h.SourceId,                 // SourceId
            h.SessionType,              // SessionType
            h.Grade,                    // Grade
            h.PromptMask,               // PromptMask
            h.AnswerMask,               // AnswerMask
            h.PromptMs,                 // PromptMs
            h.AnswerMs,                 // AnswerMs
            h.DurationMs,               // DurationMs
            h.Score,                    // Score (nullable OK)
            h.StateBeforeJson,          // StateBeforeJson
            h.StateAfterJson,           // StateAfterJson
            h.Algorithm,                // Algorithm
            h.AlgoVersion,              // AlgoVersion
            h.CreatedAt,                // CreatedAt
            h.UpdatedAt                 // UpdatedAt
        );

    /// <summary>
    /// Builds a new entity on every call rather than updating an existing one, and the SrsState
    /// ToClass below works the same way. A caller that wants to update stored data must merge or
    /// attach the result itself.
    /// </summary>
    public static FlashcardHistory ToClass(this FlashcardHistoryUpsertDto dto) =>
        new()
        {

            HistoryUid = dto.HistoryUid,
            UserId = dto.UserId,
            SourceTable = dto.SourceTable,
            SourceRootId = dto.SourceRootId,
            SourceId = dto.SourceId,
            SessionType = dto.SessionType,
            Grade = dto.Grade,
            PromptMask = dto.PromptMask,
            AnswerMask = dto.AnswerMask,
            PromptMs = dto.PromptMs,
            AnswerMs = dto.AnswerMs,
            DurationMs = dto.DurationMs,
            Score = dto.Score,
            StateBeforeJson = dto.StateBeforeJson,
            StateAfterJson = dto.StateAfterJson,
            CreatedAt = dto.CreatedAt,
            UpdatedAt = dto.UpdatedAt
        };

    // ToDto
    public static SrsStateUpsertDto ToDto(this SrsState s) =>
        new(
            s.UserId,            // UserId
            s.SourceTable,       // SourceTable
            s.SourceRootId,      // SourceRootId
            s.SourceId,          // SourceId
            s.LexemeKey,         // LexemeKey
            s.PromptMask,        // PromptMask
            s.AnswerMask,        // AnswerMask
            s.Stability,         // Stability
            s.Difficulty,        // Difficulty
            s.Reps,              // Reps
            s.Lapses,            // Lapses
            s.Interval,          // Interval
            s.LastReviewedAt,    // LastReviewedAt
            s.DueAt,             // DueAt
            s.LastGrade,         // LastGrade
            s.FsrsState,         // FsrsState
            s.FsrsJson,          // FsrsJson
            s.UpdatedAt          // UpdatedAt
        );


    // ToClass
    public static SrsState ToClass(this SrsStateUpsertDto dto) =>
        new()
        {
            UserId = dto.UserId,
            SourceTable = dto.SourceTable,
            SourceRootId = dto.SourceRootId,
            SourceId = dto.SourceId,
            LexemeKey = dto.LexemeKey,
            PromptMask = dto.PromptMask,
            AnswerMask = dto.AnswerMask,
            Stability = dto.Stability,
            Difficulty = dto.Difficulty,
            Reps = dto.Reps,
            Lapses = dto.Lapses,
            Interval = dto.Interval,
            LastReviewedAt = dto.LastReviewedAt,
            DueAt = dto.DueAt,
            LastGrade = dto.LastGrade,
            FsrsState = dto.FsrsState,
            FsrsJson = dto.FsrsJson,
            UpdatedAt = dto.UpdatedAt
        };
}
