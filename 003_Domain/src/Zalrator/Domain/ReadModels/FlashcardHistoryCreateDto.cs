/*
 * Defines data shapes for flashcard reviews. A create record carries the grade, masks, timings and
 * JSON state snapshots. A per-item progress summary sits alongside it. A query has optional
 * filters and Take/Skip paging, and a result pairs a total count with a list of FlashcardHistory
 * entities.
 */
using Zalrator.Domain.Entities;

namespace Zalrator.Domain.ReadModels;

public sealed class FlashcardHistoryCreateDto
{
    /// <summary>
    /// These nullable strings start as "" rather than null, so an unset field serializes as empty
    /// unless the caller sets it to null.
    /// </summary>
    public string? UserId { get; init; } = "";
    public string? SourceTable { get; init; } = "";
    public string? SourceRootId { get; init; } = "";
    public string? SourceId { get; init; } = "";
    /// <summary>
    /// Unless the caller assigns another value, a row is tagged "Flashcard".
    /// </summary>
    public string? SessionType { get; init; } = "Flashcard";
    public FsrsGrade Grade { get; init; }
    public FlashcardElement PromptMask { get; init; }
    public FlashcardElement AnswerMask { get; init; }
    public int? PromptMs { get; init; }
    public int? AnswerMs { get; init; }
    public int? DurationMs { get; init; }
    public double? Score { get; init; }
    public string? StateBeforeJson { get; init; }
    public string? StateAfterJson { get; init; }
    public DateTime? CreatedAt { get; init; }
}

public sealed class ItemProgressDto
{
    public string LearningItemUid { get; init; } = "";
    public int Attempts { get; init; }
    public double? AvgScore { get; init; }
    public double? LastScore { get; init; }
    public DateTime? LastReviewedUtc { get; init; }
}

public sealed class FlashcardHistoryQuery
{
    public string UserId { get; init; } = "";
    public string? SessionType { get; init; }
    public DateTime? FromUtc { get; init; }
    public DateTime? ToUtc { get; init; }
    public string? LearningItemUid { get; init; }

    // paging inputs
    public int Take { get; init; } = 100; // page size
    /// <summary>
    /// Skip is an item offset, not a page number. For example, Take 100 with Skip 200 asks for the
    /// third page of 100.
    /// </summary>
    public int Skip { get; init; } = 0;   // offset
}

public sealed class FlashcardHistoryResult
{
    public int TotalCount { get; init; }
    /// <summary>
    /// Items defaults to an empty array, so an unset result has no null list.
    /// </summary>
    public IReadOnlyList<FlashcardHistory> Items { get; init; } = Array.Empty<FlashcardHistory>();
}
