/*
 * Remote friend-link calls. Action methods send one change and report success as a bool.
 * GetFriendSummaryAsync returns one user's FriendDto or null, and GetChangedListAsync pulls links
 * changed since an optional time as domain entities.
 */
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;
using System.Threading;
using System.Threading.Tasks;


namespace RenraVel.Services.Remote
{
    public interface IFriendLinkApiClient
    {
        // 액션 API
        Task<bool> SendRequestAsync(FriendLinkDto dto, CancellationToken ct = default);
        /// <summary>
        /// Follow-up actions take only the link uid, while SendRequestAsync takes a full
        /// FriendLinkDto.
        /// </summary>
        Task<bool> AcceptAsync(string linkUid, CancellationToken ct = default);
        Task<bool> RejectAsync(string linkUid, CancellationToken ct = default);
        Task<bool> RemoveFriendAsync(string linkUid, CancellationToken ct = default);
        Task<bool> CancelAsync(string linkUid, CancellationToken ct = default);
        Task<bool> BlockAsync(string linkUid, CancellationToken ct = default);
        Task<bool> UnblockAsync(string linkUid, CancellationToken ct = default);

        // 서버에서 Friend 요약을 가져오기: AA(목록 싱크용), AB(친구 요약 도우미)
        Task<FriendDto?> GetFriendSummaryAsync(string targetUserId, CancellationToken ct = default);
        // 조회
        Task<List<FriendLink>?> GetChangedListAsync(DateTime? since, CancellationToken ct = default);
    }
}
