/*
 * Friend service that combines remote actions with a local store. Actions report success as a bool
 * and take a link uid, except a new request, which takes the addressee's user id. Single lookups
 * read locally, and the list methods sync first and then read the local data again. The overload
 * with onRemoteUpdated lets a caller show local data and be told when remote changes arrive.
 */
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;
using System.Threading;
using System.Threading.Tasks;

namespace RenraVel.Services.LocalServices
{
    public interface IFriendLocalService
    {
        // ===== 서버 의도(하이브리드: 서버→CloudReview→로컬) =====
        Task<bool> SendRequestAsync(string addresseeUserId, string? note = null, CancellationToken ct = default);
        /// <summary>
        /// Each action after SendRequestAsync addresses an existing link by its uid, not by user
        /// id.
        /// </summary>
        Task<bool> AcceptAsync(string linkUid, CancellationToken ct = default);
        Task<bool> RejectAsync(string linkUid, CancellationToken ct = default);
        Task<bool> RemoveFriendAsync(string linkUid, CancellationToken ct = default);
        Task<bool> CancelAsync(string linkUid, CancellationToken ct = default);   // 내 발신 대기 철회
        Task<bool> BlockAsync(string linkUid, CancellationToken ct = default);
        Task<bool> UnblockAsync(string linkUid, CancellationToken ct = default);

        // ===== 조회(로컬 전용) =====
        Task<Friend> GetFriendAsync(string userId, CancellationToken ct = default);

        // ===== 목록(로컬→원격 동기화 후, 로컬 재조회) =====
        Task<List<FriendLinkSummary>> GetFriendListAsync(CancellationToken ct = default);

        // ===== 목록(로컬→원격 동기화 후, 로컬 재조회 + 값이 바뀌면 이벤트 발생) =====
        Task<List<FriendLinkSummary>> GetFriendListAsync(Action onRemoteUpdated, CancellationToken ct = default);
    }
}
