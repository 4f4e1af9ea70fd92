/*
 * Client for friend-link actions: sending, accepting, rejecting, cancelling and removing requests
 * or friends, blocking and unblocking users, reading one friend summary and pulling changed links.
 * The action methods reduce each reply to its Success flag, so the server message and body are
 * dropped. The summary read throws on failure, and the change pull falls back to an empty list.
 */
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;
using RenraVel.Services.Api;
using Microsoft.Extensions.Logging;
using System.Threading;
using System.Threading.Tasks;

namespace RenraVel.Services.Remote
{
    public class FriendLinkApiClient : IFriendLinkApiClient
    {
        private readonly IBaseApiClient _client;
        public FriendLinkApiClient(IBaseApiClient client) => _client = client;

        /// <summary>
        /// Any failure comes back as false, with no message for the caller.
        /// </summary>
        public async Task<bool> SendRequestAsync(FriendLinkDto dto, CancellationToken ct)
            => (await _client.PostAsync<bool>("/api/friends/request", dto, ct)).Success;

        /// <summary>
        /// These POST without a body and put the id straight into the path.
        /// </summary>
        public async Task<bool> AcceptAsync(string linkUid, CancellationToken ct = default) => (await _client.PostAsync<bool>($"/api/friends/accept/{linkUid}", ct)).Success;
        public async Task<bool> RejectAsync(string linkUid, CancellationToken ct = default) => (await _client.PostAsync<bool>($"/api/friends/reject/{linkUid}", ct)).Success;
        public async Task<bool> RemoveFriendAsync(string linkUid, CancellationToken ct = default) => (await _client.PostAsync<bool>($"/api/friends/removefriend/{linkUid}", ct)).Success;
        public async Task<bool> CancelAsync(string linkUid, CancellationToken ct = default) => (await _client.PostAsync<bool>($"/api/friends/cancel/{linkUid}", ct)).Success;

        public async Task<bool> BlockAsync(string targetUserId, CancellationToken ct = default) => (await _client.PostAsync<bool>($"/api/friends/block/{targetUserId}", ct)).Success;
        public async Task<bool> UnblockAsync(string targetUserId, CancellationToken ct = default) => (await _client.PostAsync<bool>($"/api/friends/unblock/{targetUserId}", ct)).Success;

        public async Task<FriendDto> GetFriendSummaryAsync(string linkUid, CancellationToken ct)
        {
            // The id is escaped and sent as the targetUserId query value; a failed result throws
            // with the server message.
            var encodedUid = Uri.EscapeDataString(linkUid);
            var result = await _client.GetAsync<FriendDto>($"/api/friends/summary?targetUserId={encodedUid}", ct);

            if (!result.Success) throw new Exception(result.Message);
            return result.Data;
        }

        public async Task<List<FriendLink>> GetChangedListAsync(DateTime? since, CancellationToken ct = default)
        {
            var path = "api/friends/changes";
            if (since.HasValue)
            {
                // Relabelled as UTC, not converted, then sent in round-trip "o" format; with no
                // since the whole change list is requested.
                var sinceUtc = DateTime.SpecifyKind(since.Value, DateTimeKind.Utc);
                path += $"?since={Uri.EscapeDataString(sinceUtc.ToString("o"))}";
            }

            var result = await _client.GetAsync<List<FriendLink>>(path, ct);
            return result.Success ? result.Data : new();
        }

    }
}
