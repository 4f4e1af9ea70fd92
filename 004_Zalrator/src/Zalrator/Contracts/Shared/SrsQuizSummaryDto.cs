/*
 * Mutable counts summarizing a quiz: items, cards, and cards split into new, learning and
 * to-review.
 */
namespace Zalrator.Contracts.Shared;

public class SrsQuizSummaryDto {
	public int ItemCount { get; set; }

	public int CardCount { get; set; }

	public int NewCards { get; set; }

	public int LearningCards { get; set; }

	public int ToReviewCards { get; set; }
}
