/*
 * Declares the link between lessons, lesson items and lexeme keys. It has index-building calls per
 * lesson or per item list, and an upsert whose item uid, surface, and start and end offsets are
 * optional. Keys are read by lesson, by item, or by item list within a target language.
 */
using Zalrator.Domain.Entities;

namespace Zalrator.Domain.Interfaces;

public interface ILessonItemLexemeRepository
{
    Task EnsureLessonLexemeIndexAsync(string lessonUid, CancellationToken ct);
    Task EnsureLessonItemLexemeIndexAsync(IReadOnlyList<string> lessonItemUids, CancellationToken ct = default);
    Task UpsertAsync(string lessonUid, string lexemeKey, string? lessonItemUid = null, string? surface = null, int? start = null, int? end = null, CancellationToken ct = default);
    Task<IReadOnlyList<string>> GetLexemeKeysByLessonUidAsync(string lessonUid, bool globalColor = true, CancellationToken ct = default);
    Task<IReadOnlyList<string>> GetLexemeKeysAsync(string lessonItemUid, CancellationToken ct);
    Task<IReadOnlyList<string>> GetLexemeKeysByLessonItemUidsAsync(string langTarget, IReadOnlyList<string> lessonItemUids, bool globalColor = true, CancellationToken ct = default);
}
