/*
 * Immutable records for lexeme grades: one upsert request, grade maps keyed by lesson or lesson
 * item, and a batch lookup request with its flat response map.
 */
using System.Collections.Generic;

namespace Zalrator.Contracts.Shared;

/// <summary>
/// Start and End are optional and are null when the caller omits them.
/// </summary>
public sealed record LexemeGradeUpsertRequest
(
    string  LexemeKey,
    int     Grade,
    string  LessonUid,
    string  Surface,
    int?    Start = null,
    int?    End   = null
);

public sealed record LexemeMapByLessonResponse
(
    string LessonUid,
    Dictionary<string,int> Grades  // lexemeKey -> grade (0..100)
);

public sealed record LexemeMapResponse
(
    string LessonItemUid,
    Dictionary<string,int> Grades  // lexemeKey -> grade (0..100)
);

/// <summary>
/// GlobalColor is true unless the caller passes false.
/// </summary>
public sealed record LexemeMapByLessonItemsRequest
(
    string LangTarget,
    IReadOnlyList<string> LessonItemUids,
    bool GlobalColor = true
);

public sealed record LexemeMapByLessonItemsResponse
(
    Dictionary<string,int> Map
);
