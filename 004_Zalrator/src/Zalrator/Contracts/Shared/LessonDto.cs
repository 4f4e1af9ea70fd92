
/*
 * Holds a lesson's metadata, ownership, visibility and like count as a mutable record, so two
 * instances are equal when every property matches.
 */
namespace Zalrator.Contracts.Shared;

public record LessonDto
{
    public string?        LessonUid     { get; set; }
    public string?        CourseUid     { get; set; }
    /// <summary>
    /// LessonType is not nullable, so an unset value reads as the enum's zero member rather than
    /// null.
    /// </summary>
    public LessonType     LessonType    { get; set; }
    public int            LessonNo      { get; set; }
    public string?        LessonTitle   { get; set; }
    public string?        NativeTitle   { get; set; }
    public string?        LangTarget    { get; set; }
    public string?        LangNative    { get; set; }
    public string?        Level         { get; set; }
    public string?        SourceUrl     { get; set; }
    public string?        VideoId       { get; set; }
    public string?        Duration      { get; set; }
    /// <summary>
    /// Length is nullable, so a missing length can be told apart from a length of zero.
    /// </summary>
    public int?           Length        { get; set; }
    public string?        Memo          { get; set; }
    public string?        Hashtags      { get; set; }
    public string?        CategoryID    { get; set; }
    public string?        RoleID        { get; set; }

    // COURSE-4: ownership & visibility for UI pre-flight checks
    public string?          OwnerId     { get; set; }
    /// <summary>
    /// An unset Visibility falls back to the enum's zero member.
    /// </summary>
    public VisibilityLevel  Visibility  { get; set; }

    // COURSE-4: like count — populated by GetMyLessons and GetLessonsInCourse.
    // IsLikedByCurrentUser is intentionally omitted (personal state — use /like-status endpoint).
    public int LikeCount { get; set; }
}
