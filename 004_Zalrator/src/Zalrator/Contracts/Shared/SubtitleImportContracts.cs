namespace Zalrator.Contracts.Shared;

/// <summary>
/// Request payload for importing YouTube subtitles.
/// </summary>
/// <param name="VideoId">YouTube Video ID (or URL).</param>
/// <param name="Lang">BCP-47 language code (e.g. "en", "ja"). If null, implementation should try to auto-detect or default.</param>
/// <param name="LessonUid">Optional Lesson ID to associate the cleaned subtitles with.</param>
/// <param name="PreferAuto">If true, prefer auto-generated subtitles; if false, prefer manual ones.</param>
public sealed record SubtitleImportRequest(
    string VideoId,
    string? Lang = null,
    string? LessonUid = null,
    bool PreferAuto = true
);

/// <summary>
/// Result of a YouTube subtitle import operation.
/// </summary>
public sealed record SubtitleImportResult(
    bool Success,
    string? VideoId = null,
    string? Title = null,
    string? Duration = null,
    string? Language = null,
    int? CueCount = null,
    bool? SavedToLesson = null,
    string? LessonUid = null
)
{
    /// <summary>
    /// Set via initializer, separate from the positional result fields.
    /// </summary>
    public string? VttPath { get; init; }
    public string? Article { get; init; }
}
