/*
 * Input for a word lookup, where the lesson item id is optional and refresh defaults to off.
 */
namespace Zalrator.Contracts.Shared;

public sealed class LookupRequest
{
    public string Surface { get; set; } = "";
    public string LangTarget { get; set; } = "";
    public string LangNative { get; set; } = "";
    public string? LessonItemUid { get; set; }
    public bool ForceRefresh { get; set; } = false;
}
