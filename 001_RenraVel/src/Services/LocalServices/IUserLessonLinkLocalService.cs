using Zalrator.Domain.Entities;
using System.Threading;
using System.Threading.Tasks;

namespace RenraVel.Services.LocalServices
{
    /// <summary>
    /// The user's library links to lessons, kept locally and synced.
    /// </summary>
    public interface IUserLessonLinkLocalService
    {
        // 연결 추가/갱신
        Task UpsertAsync(UserLessonLink link, CancellationToken ct = default);
        // 연결 해제 (서버 DELETE + 로컬 soft delete + 큐)
        Task RemoveAsync(string userId, string lessonUid, CancellationToken ct = default);
        // 목록(로컬→원격 동기화 후, 로컬 재조회)
        Task<List<Lesson>> GetListAsync(string userId, string langTarget, string langNative, CancellationToken ct = default);
    }
}
