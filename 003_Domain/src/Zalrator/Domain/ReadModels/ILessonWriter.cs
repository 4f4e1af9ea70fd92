/*
 * Edits lessons. Adding an item returns a string. Updating an item or the title accepts an
 * optional row version byte array, and an item is soft-deleted by its id.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Zalrator.Domain.ReadModels;

// 수정 기능이 필요할 때만 붙이는 옵션 인터페이스
public interface ILessonWriter
{
    Task<string> AddItemAsync(string lessonId, LessonItemRWDto dto, CancellationToken ct = default);
    Task UpdateItemAsync(string lessonId, LessonItemRWDto dto, byte[]? rowVersion = null, CancellationToken ct = default);
    Task SoftDeleteItemAsync(string lessonId, string itemId, CancellationToken ct = default);
    Task UpdateLessonTitleAsync(string lessonId, string title, byte[]? rowVersion = null, CancellationToken ct = default);
}
