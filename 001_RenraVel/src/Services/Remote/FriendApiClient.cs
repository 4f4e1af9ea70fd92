/*
 * Loads the friend list from the server, throws an Exception carrying the server message on
 * failure, and turns a missing body on success into an empty list.
 */
using Zalrator.Contracts.Shared;
using RenraVel.Services.Api;
using System.Threading;
using System.Threading.Tasks;

namespace RenraVel.Services.Remote
{
    public class FriendApiClient : IFriendApiClient
    {
        private readonly IBaseApiClient _client;
        public FriendApiClient(IBaseApiClient client) => _client = client;

        public async Task<List<FriendDto>> GetFriendListAsync(CancellationToken ct)
        {
            var result = await _client.GetAsync<List<FriendDto>>("/api/friends/list", ct);
            if (!result.Success) throw new Exception(result.Message);
            return result.Data ?? new();
        }
    }
}
