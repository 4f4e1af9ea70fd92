/*
 * Immutable records carrying lesson and lesson-item fields, published-lesson summaries and lesson
 * choices. Only LessonOption derives a value: its display label.
 */
using Zalrator.Domain.Entities;
namespace Zalrator.Domain.ReadModels;

public record LessonRWDto
(
	string LessonId,
	string Title,
	string LangTarget,
	string LangNative
);

public record LessonItemRWDto
(
	string ItemUid,
	LessonItemType ItemType,
	string Target,
	string TargetChunks,
	string Speaker,
	int Number
);

public record MyPublishedSummary(
	string LessonUid,
	string? LessonTitle,
	string? NativeTitle,
	string? LangTarget,
	string? LangNative,
	VisibilityLevel Visibility,
	DateTime UpdatedAt,
	int ShareCount
);

public record LessonOption(
	string LessonUid,
	string? Title,
	string? NativeTitle,
	VisibilityLevel Visibility
)
{
	/// <summary>
	/// The visibility goes in parentheses before the title, and the native title is appended only
	/// when it is not blank. For example, Title "A" with NativeTitle "B" gives "(level) A · B",
	/// while a blank NativeTitle gives "(level) A".
	/// </summary>
	public string Display =>
		$"({Visibility}) {(string.IsNullOrWhiteSpace(NativeTitle) ? Title : $"{Title} · {NativeTitle}")}";
}
