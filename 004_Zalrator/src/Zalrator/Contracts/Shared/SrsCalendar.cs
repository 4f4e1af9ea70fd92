/*
 * Per-day spaced-repetition calendar data, with grades and counts split into last-reviewed and due
 * groups for three channels: target, native and audio. The totals and display text are computed
 * from the counts, and the cell type holds prebuilt text for a date.
 */
using Zalrator.Domain;

namespace Zalrator.Contracts.Shared;

public sealed class SrsCalendarDayInfo {
	public DateTime Date { get; set; }

	/// <summary>
	/// These grades are nullable but start at FsrsGrade.None, so both null and None can appear.
	/// </summary>
	public FsrsGrade? LastTargetGrade { get; set; } = FsrsGrade.None;
	public FsrsGrade? LastNativeGrade { get; set; } = FsrsGrade.None;
	public FsrsGrade? LastAudioGrade { get; set; } = FsrsGrade.None;

	public FsrsGrade? DueTargetGrade { get; set; } = FsrsGrade.None;
	public FsrsGrade? DueNativeGrade { get; set; } = FsrsGrade.None;
	public FsrsGrade? DueAudioGrade { get; set; } = FsrsGrade.None;

	public int LastTargetCount { get; set; }
	public int LastNativeCount { get; set; }
	public int LastAudioCount { get; set; }

	public int DueTargetCount { get; set; }
	public int DueNativeCount { get; set; }
	public int DueAudioCount { get; set; }

	public int LastReviewTotal => LastTargetCount + LastNativeCount + LastAudioCount;
	public int DueTotal => DueTargetCount + DueNativeCount + DueAudioCount;
	/// <summary>
	/// Sums all six counts; for example, last counts 2, 1, 0 and due counts 3, 0, 1 give 7.
	/// </summary>
	public int Total => LastReviewTotal + DueTotal;

	/// <summary>
	/// Empty when Total is zero or negative, otherwise wrapped in parentheses, so 7 becomes "(7)".
	/// </summary>
	public string TotalText => Total <= 0 ? "" : $"({Total})";
}

public sealed class SrsCalendarCellInfo {
	public DateTime Date { get; set; }
	public string LastText { get; set; } = "";
	public string DueText { get; set; } = "";
}
