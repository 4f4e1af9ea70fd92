using Zalrator.Contracts.Shared;

namespace RenraVel.Services.Remote;

/// <summary>
/// Lexeme grade storage and grade-map lookups.
/// </summary>
public interface ILexemeGradeApiClient
{
    // POST 등급 저장
    Task<bool> UpsertAsync(string lexemeKey, int grade, string lessonUid, string? surface, int? start, int? end, CancellationToken ct = default);
    // BA. 이 레슨의 surface -> grade 맵 (LessonManager SRS 람다 대체용)
    Task<LexemeMapByLessonResponse?> GetSrsMapByLessonAsync(string lessonUid, bool globalColor, CancellationToken ct = default);
    // BB. 레슨-아이템 아이디에 대한 Surface->grade맵(보드 무지개 하이라이트 대체용)
    Task<Dictionary<string, int>?> GetSrsMapByLessonItemsAsync(string langTarget, IReadOnlyList<string> lessonItemUids, bool globalColor, CancellationToken ct = default);
    // GET 단건 조회(디버그용)
    Task<LexemeMapResponse?> GetSrsMapAsync(string lessonItemUid, CancellationToken ct = default);
}
