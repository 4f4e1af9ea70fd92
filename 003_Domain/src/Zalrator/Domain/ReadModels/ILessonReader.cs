/*
 * Gives read-only lesson access: a capabilities descriptor, the lesson by id as a nullable result,
 * and its items as a read-only list.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Zalrator.Domain.ReadModels;

// 읽기 전용 인터페이스 (리스트/상세용)
public interface ILessonReader
{
    LessonCapabilities Capabilities { get; }
    Task<LessonRWDto?> GetLessonAsync(string lessonId, CancellationToken ct = default);
    Task<IReadOnlyList<LessonItemRWDto>> GetItemsAsync(string lessonId, CancellationToken ct = default);
}
