/*
 * Defines read-only lesson records for listings. Shared briefs carry visibility and share time,
 * summaries add languages, item count and owner, and official summaries drop visibility and owner.
 */
namespace Zalrator.Domain.ReadModels;

public record SharedLessonBrief( // 產品 (放在 Domain 層)
    string LessonUid,
    string LessonTitle,
    string NativeTitle,
    VisibilityLevel Visibility,
    DateTime SharedAtUtc);

public record LessonSummary(
    string LessonUid, string Title,
    string LangTarget, string LangNative,
    int ItemCount, DateTime UpdatedAt,
    VisibilityLevel Visibility, string OwnerId
);

public record OfficialLessonSummary(string LessonUid, string Title, string LangTarget, string LangNative, int ItemCount, DateTime UpdatedAt);
