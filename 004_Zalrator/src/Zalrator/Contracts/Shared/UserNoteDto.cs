/*
 * Holds a user note as init-only nullable strings: identifiers, a title, a source table and uid,
 * delta JSON, sanitized HTML and index text, any of which may stay null.
 */
namespace Zalrator.Contracts.Shared;

public record UserNoteDto
{
    public string? NoteUid { get; init; }
    public string? UserId { get; init; }
    public string? LessonUid { get; init; }
    public string? LangNative { get; init; }
    public string? Title { get; init; }
    public string? SourceTable { get; init; }
    public string? SourceUid { get; init; }
    public string? DeltaJson { get; init; }
    public string? HtmlSanitized { get; init; }
    public string? TextIndex { get; init; }
}
