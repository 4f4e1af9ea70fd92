/*
 * Holds an immutable activity summary: attempt count, an optional average score, total seconds,
 * active days and the current streak.
 */
namespace Zalrator.Domain.ReadModels;

public sealed class SummaryDto
{
    public int TotalAttempts { get; init; }
    public double? AvgScore { get; init; }
    public int TotalDurationSec { get; init; }
    public int ActiveDays { get; init; }
    public int CurrentStreakDays { get; init; }
}
