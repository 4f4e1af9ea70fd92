/*
 * Immutable record pairing hashtag and keyword lists for lesson search.
 */
using System.Collections.Generic;

namespace Zalrator.Contracts.Shared;

using System.Collections.Generic;

public record LessonSearchQuery(List<string> Hashtags, List<string> Keywords);
