using Zalrator.Contracts.Shared;

namespace RenraVel.Services.Remote
{
    /// <summary>
    /// Read-only friend summaries from the server.
    /// </summary>
    public interface IFriendApiClient
    {
        //// 서버에서 Friend 요약을 가져오기: AA(목록 싱크용), AB(친구 요약 도우미)
        Task<List<FriendDto>?> GetFriendListAsync(CancellationToken ct); 
    }
}
