/*
 * Request and response lists for turning lesson item UIDs into lesson UIDs; both lists start
 * empty.
 */
using System.Collections.Generic;

namespace Zalrator.Contracts.Shared;

public sealed class ResolveLessonUidsRequest
{
    public List<string> LessonItemUids { get; set; } = new();
}

public sealed class ResolveLessonUidsResponse
{
    public List<string> LessonUids { get; set; } = new();
}
