/*
 * One lesson search hit; default! leaves the required strings null until they are assigned, while
 * Hashtags starts as an empty list.
 */
using System.Collections.Generic;

namespace Zalrator.Contracts.Shared;

public class LessonSearchResultDto
{
    public string LessonUid { get; set; } = default!;
    public string Name { get; set; } = default!;
    public string? Memo { get; set; }
    public string LangTarget { get; set; } = default!;
    public string LangNative { get; set; } = default!;
    public List<string> Hashtags { get; set; } = new();

}
