using Zalrator.Domain.Entities;

namespace Zalrator.Domain.ReadModels;
/// <summary>
/// Carries what a user may do with one lesson; IsUserOwned, CanEdit and CanPublish come from the
/// same owner check.
/// </summary>
public record LessonCapabilities(
	LessonScope Scope,
	bool CanEdit,
	bool CanShare,
	bool CanPublish,
	bool IsUserOwned
);

public static class LessonCapabilityExtensions
{
	/// <summary>
	/// A lesson with null OwnerId is Official (portal) scope and never editable; sharing is always allowed.
	/// </summary>
	public static LessonCapabilities EvalCaps(this Lesson l, string userId)
		=> new LessonCapabilities(
			(l.OwnerId is null ? LessonScope.Official : LessonScope.Authored),
			(l.OwnerId == userId),
			true,
			(l.OwnerId == userId),
			(l.OwnerId == userId)
		);
}
