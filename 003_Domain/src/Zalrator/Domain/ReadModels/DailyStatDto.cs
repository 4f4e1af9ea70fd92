/*
 * Holds one day's review count, optional average score and total duration in seconds.
 */
namespace Zalrator.Domain.ReadModels;

public sealed class DailyStatDto
{
    public DateOnly Day { get; init; }
    public int Count { get; init; }
    public double? AvgScore { get; init; }
    public int TotalDurationSec { get; init; }
}
