/*
 * Keeps the signed-in user's friend links in local storage and routes each friend action through
 * the friend sync service. Reads come straight from the local link repository and are reshaped so
 * that the other person in each link becomes the friend, and one overload also starts a background
 * refresh of friends and lesson shares. Sending a request looks both users up on the server,
 * stores them locally, creates a pending link and hands its DTO to sync, or accepts at once when
 * the other person has already asked. Accept, reject, remove, cancel, block and unblock check the
 * local link and then pass its uid to the matching sync call.
 */
using Zalrator.Contracts.Extensions;
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using RenraVel.Models;
using RenraVel.Services.Remote;
using RenraVel.Services.Sync;
using Microsoft.Extensions.Logging;
using Constants = RenraVel.Helpers.Constants;

namespace RenraVel.Services.LocalServices
{
    public class FriendLocalService : IFriendLocalService
    {
        /// <summary>
        /// Local store of user profiles (id, name, email, time zone), filled from server lookups
        /// when a request is sent.
        /// </summary>
        private readonly IFriendRepository _friendRepo;
        /// <summary>
        /// Local store of FriendLink rows, which every read and status check in this class goes
        /// through.
        /// </summary>
        private readonly IFriendLinkRepository _localRepo;
        /// <summary>
        /// Server API, used here for user summaries and for the direct accept when a request
        /// crosses an incoming one.
        /// </summary>
        private readonly IFriendLinkApiClient _remoteApi;
        private readonly IFriendSyncService _friendSync;
        private readonly ILessonShareSyncService _shareSync;
        private readonly ILogger<FriendSyncService> _logger;
        // Read at each use: the service lives as long as the app, and another account may sign in.
        private string _currentUserId => UserSession.Instance?.UserId;

        public FriendLocalService(
            IFriendRepository friendRepo,
            IFriendLinkRepository local,
            IFriendLinkApiClient remote,
            IFriendSyncService friendSync,
            ILessonShareSyncService shareSync,
            ISyncQueueRepository syncQueue,
            ILogger<FriendSyncService> logger) {
            _remoteApi = remote;
            _localRepo = local;
            _friendRepo = friendRepo;
            _friendSync = friendSync;
            _shareSync = shareSync;
            _logger = logger;
        }

        /// <summary>
        /// For each link the current user is on, the other side becomes the friend: when the user
        /// is the requester, the addressee's id, name and email are used, otherwise the
        /// requester's. The final flag is true only for links the user received. Example: for user
        /// A, link A→B gives friend B with false, and link C→A gives friend C with true.
        /// </summary>
        public async Task<List<FriendLinkSummary>> GetFriendListAsync(CancellationToken ct = default) {
            // 1. 先讀本地
            var local = await _localRepo.GetFriendListAsync(_currentUserId, ct);
            return local.Select(f => new FriendLinkSummary(
                f.LinkUid,
                f.RequesterUserId == _currentUserId ? f.AddresseeUserId : f.RequesterUserId,
                f.RequesterUserId == _currentUserId ? f.Addressee.DisplayName : f.Requester.DisplayName,
                f.RequesterUserId == _currentUserId ? f.Addressee.Email : f.Requester.Email,
                f.Status,
                f.AddresseeUserId == _currentUserId
            )).ToList();
        }

        // 新內多載：回傳 list 並在背景觸發同步
        public async Task<List<FriendLinkSummary>> GetFriendListAsync(
            Action? onRemoteUpdated = null,
            CancellationToken ct = default) {
            // The local list is returned without waiting on the network, and the remote refresh
            // runs afterward.
            var result = await GetFriendListAsync(ct);

            // The caller never awaits this task. Friend sync runs first and gets onRemoteUpdated,
            // then lesson-share sync runs with no callback.
            _ = Task.Run(async () => {
                await _friendSync.SyncFromRemoteAndNotifyAsync(_currentUserId, onRemoteUpdated, ct);
                await _shareSync.SyncFromRemoteAndNotifyAsync(_currentUserId, null, ct);
            }, ct);

            return result;
        }

        /// <summary>
        /// Every failure path throws rather than returning false. True means either a new pending
        /// link was created and handed to sync, or an incoming request was accepted.
        /// </summary>
        public async Task<bool> SendRequestAsync(
            string addresseeUserId, string? note = null, CancellationToken ct = default) {
            if (!NetworkService.IsWebOnline) {
                throw new Exception("離線狀態無法操作本功能!");
            }

            // 從線上抓取使用者資料
            Friend? friend = null;
            // Both users are looked up on the server, so an unknown id fails here before any local
            // data changes.
            friend = await GetFriendRemoteAsync(addresseeUserId);
            if (friend is null) {
                throw new Exception("找不到使用者!");
            }
            Friend? self = null;
            self = await GetFriendRemoteAsync(_currentUserId);
            if (self is null) {
                throw new Exception("找不到使用者!");
            }
            // The check uses the id the server returned, not the caller's raw input.
            if (friend.UserId == _currentUserId) {
                throw new Exception("不能加自己為好友!");
            }

            // 用 UserId 當主鍵去查（项目使用 UserId ）
            addresseeUserId = friend.UserId;

            // 三情況處理
            var existing = await _localRepo.GetLinkAsync(_currentUserId, addresseeUserId, ct);
            // An existing link blocks a new request unless it is a pending request sent by the
            // other user, in which case sending turns into accepting.
            if (existing != null) {
                // 如果對方剛好向你發過 request（狀態 = Pending(0), Requester = 對方），自動 Accept
                if (existing.Status == FriendStatus.Pending &&
                    existing.RequesterUserId == addresseeUserId) {
                    // The local row is updated first, then the server is told directly instead of
                    // going through the sync queue.
                    await AcceptInternalAsync(existing, addresseeUserId, ct);
                    // 同步到遠端
                    await _remoteApi.AcceptAsync(existing.LinkUid, ct);
                    return true;
                }
                // Every other existing status ends here, including a pending request the current
                // user sent.
                throw new InvalidOperationException($"已存在好友關係或邀請（狀態：{existing.Status}）");
            }

            //（如需本地快取 friend）對方/自己都 Upsert
            await _friendRepo.UpsertFriendAsync(friend);
            await _friendRepo.UpsertFriendAsync(self);

            // 建立新的 FriendLink（Pending）
            var link = await AddAsync(_currentUserId, friend.UserId, note, ct);
            var dto = link.ToDto();

            // 4) 正常走 Enqueue → 由 FriendSyncService 決定是「立即推送」還是「加入佇列」
            await _friendSync.EnqueueOrUploadAsync(link.LinkUid, dto, ct);
            return true;
        }

        /// <summary>
        /// 接受邀請（本地狀態 Pending -> Accepted）
        /// </summary>
        public async Task<bool> AcceptAsync(string linkUid, CancellationToken ct = default) {
            // Only the existence of the local link is checked before its uid goes to sync. False
            // means no such link.
            if (!NetworkService.IsWebOnline) {
                throw new Exception("離線狀態無法操作本功能!");
            }
            var link = await _localRepo.GetByUidAsync(linkUid, ct);
            if (link is null) {
                return false;
            }

            // 加入同步佇列與干預同步
            await _friendSync.EnqueueOrAcceptAsync(linkUid, ct);
            return true;
        }

        /// <summary>
        /// 拒絕邀請（把 local Friend_Link 的 Status 設為 Rejected）
        /// </summary>
        public async Task<bool> RejectAsync(string linkUid, CancellationToken ct = default) {
            if (!NetworkService.IsWebOnline) {
                throw new Exception("離線狀態無法操作本功能!");
            }
            var link = await _localRepo.GetByUidAsync(linkUid, ct);
            if (link is null) {
                return false;
            }
            // A wrong role throws, while a missing link or a non-pending status returns false.
            if (link.AddresseeUserId != _currentUserId) {
                throw new InvalidOperationException("只有受邀者可拒絕");
            }
            if (link.Status != FriendStatus.Pending) {
                return false;
            }

            // 加入同步佇列與干預同步
            await _friendSync.EnqueueOrRejectAsync(linkUid, ct);
            return true;
        }

        /// <summary>
        /// 不追蹤（把 local Friend_Link 的 Status 設為 Removed）
        /// </summary>
        public async Task<bool> RemoveFriendAsync(string linkUid, CancellationToken ct = default) {
            if (!NetworkService.IsWebOnline) {
                throw new Exception("離線狀態無法操作本功能!");
            }
            var link = await _localRepo.GetByUidAsync(linkUid, ct);
            if (link is null) {
                return false;
            }
            // Only accepted friendships can be removed. Other statuses return false without
            // calling sync.
            if (link.Status != FriendStatus.Accepted) {
                return false;
            }

            // 加入同步佇列與干預同步
            await _friendSync.EnqueueOrRemoveFriendAsync(linkUid, ct);
            return true;
        }

        /// <summary>
        /// 取消邀請（把 local Friend_Link 的 Status 設為 Cancelled）
        /// </summary>
        public async Task<bool> CancelAsync(string linkUid, CancellationToken ct = default) {
            if (!NetworkService.IsWebOnline) {
                throw new Exception("離線狀態無法操作本功能!");
            }
            var link = await _localRepo.GetByUidAsync(linkUid, ct);
            if (link is null) {
                return false;
            }
            // This mirrors the reject rule: only the requester may cancel, and only while the link
            // is pending.
            if (link.RequesterUserId != _currentUserId) {
                throw new InvalidOperationException("只有發送者可取消邀請");
            }
            if (link.Status != FriendStatus.Pending) {
                return false;
            }

            // 加入同步佇列與干預同步
            await _friendSync.EnqueueOrCancelAsync(linkUid, ct);
            return true;
        }

        /// <summary>
        /// 封鎖（把 local Friend_Link 的 Status 設為 Blocked）
        /// </summary>
        public async Task<bool> BlockAsync(string linkUid, CancellationToken ct = default) {
            if (!NetworkService.IsWebOnline) {
                throw new Exception("離線狀態無法操作本功能!");
            }
            var link = await _localRepo.GetByUidAsync(linkUid, ct);
            if (link is null) {
                return false;
            }
            // Blocking is limited to accepted links, and a pending or any other link returns
            // false.
            if (link.Status != FriendStatus.Accepted) {
                return false;
            }

            // 加入同步佇列與干預同步
            await _friendSync.EnqueueOrBlockAsync(linkUid, ct);
            return true;
        }

        /// <summary>
        /// 解除封鎖（把 local Friend_Link 的 Status 設為 Removed）
        /// </summary>
        public async Task<bool> UnblockAsync(string linkUid, CancellationToken ct = default) {
            var link = await _localRepo.GetByUidAsync(linkUid, ct);
            if (link is null) {
                return false;
            }
            // Only a link currently in the blocked status is passed to sync. Anything else returns
            // false.
            if (link.Status != FriendStatus.Blocked) {
                return false;
            }

            // 加入同步佇列與干預同步
            await _friendSync.EnqueueOrUnblockAsync(linkUid, ct);
            return true;
        }

        /// <summary>
        /// Moves a pending link to accepted in the local row only and stamps RespondedAt and
        /// UpdatedAt in UTC. A link that is not pending is left untouched and false is returned.
        /// </summary>
        private async Task<bool> AcceptInternalAsync(FriendLink link, string responderUserId, CancellationToken ct) {
            if (link.Status != FriendStatus.Pending) {
                return false;
            }
            link.Status = FriendStatus.Accepted;
            link.RespondedAt = DateTime.UtcNow;
            link.UpdatedAt = DateTime.UtcNow;
            await _localRepo.UpdateAsync(link, ct);

            return true;
        }

        /// <summary>
        /// Builds a Friend entity from the server's friend summary by copying id, name, email and
        /// time zone. Returns null when the server gives no summary.
        /// </summary>
        private async Task<Friend?> GetFriendRemoteAsync(string targetUserId) {
            var data = await _remoteApi.GetFriendSummaryAsync(targetUserId, default);
            if (data == null) {
                return null;
            }
            var friend = new Friend() {
                UserId = data.FriendUserId,
                DisplayName = data.FriendName,
                Email = data.FriendEmail,
                TimeZoneId = data.TimeZoneId
            };
            return friend;
        }

        /// <summary>
        /// Reads only the local profile store, with no server call.
        /// </summary>
        public async Task<Friend?> GetFriendAsync(string userId, CancellationToken ct = default) {
            return await _friendRepo.GetFriendAsync(userId, ct);
        }

        /// <summary>
        /// 加入本地 Friend_Link 當作 pending；export 給 Sync 用
        /// </summary>
        private async Task<FriendLink> AddAsync(string requesterUserId, string addresseeUserId, string? note, CancellationToken ct = default) {
            // The uid is generated on the client, so the same id serves the local row and the DTO
            // sent for sync. Navigation properties are left null, and only the id fields tie the
            // two users to the link.
            var link = new FriendLink {
                LinkUid = Guid.NewGuid().ToString(),
                RequesterUserId = requesterUserId,
                Requester = null!,
                AddresseeUserId = addresseeUserId,
                Addressee = null!,
                Status = FriendStatus.Pending,
                Note = note,
                RequestedAt = DateTime.UtcNow
            };
            await _localRepo.AddAsync(link, ct);
            return link;
        }
    }
}
