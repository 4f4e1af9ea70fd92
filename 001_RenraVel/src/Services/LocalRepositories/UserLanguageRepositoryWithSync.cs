/*
 * Wraps another IUserLanguageRepository: reads and some local-only writes pass straight through,
 * while UpsertAsync, SetActiveAsync, MarkToDeleteAsync and TouchLastUsedAsync first write through
 * the inner repository and then put a full-row "Upsert" entry on the sync queue. For the three
 * flag and timestamp operations, the row is read back with FindAsync after the write, so the
 * queued payload carries the state the inner store now holds. Each queue entry is keyed by user id
 * and language code joined with a pipe, because the row has no single id of its own.
 */
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using RenraVel.Services.Remote;
using RenraVel.Services.Sync;

namespace RenraVel.Services.LocalRepositories
{
    // ⛓️ UserLanguage — quan hệ ngôn ngữ của user (★⭐😢)
    //
    // Khác UserWord/UserLangState vì có 3 flag rõ ràng (IsTarget / IsNative / IsGood) tách bạch.
    // Composite key: natural key (userId + languageCode) — không có Uid đơn.
    //
    // Đồng bộ:
    //   Upsert + Enqueue — push nguyên row
    public class UserLanguageRepositoryWithSync : IUserLanguageRepository
    {
        private const string EntityName = "UserLanguage";
        /// <summary>
        /// Every write, including marking a row for deletion, is queued under this one action.
        /// Deletion travels as the IsToDelete flag inside the payload, not as a separate action.
        /// </summary>
        private const string ActionType = "Upsert";

        private readonly IUserLanguageRepository _inner;
        private readonly ISyncQueueRepository    _queueRepo;
        private readonly IUserLanguageApiClient  _remoteApi;

        public UserLanguageRepositoryWithSync(
            IUserLanguageRepository inner,
            ISyncQueueRepository queueRepo,
            IUserLanguageApiClient remoteApi)
        {
            _inner     = inner;
            _queueRepo = queueRepo;
            _remoteApi = remoteApi;
        }

        // ============================================================
        // QUERIES — delegate
        // ============================================================
        public Task<List<UserLanguage>> GetMyTargetsAsync(string userId, bool activeOnly = true, CancellationToken ct = default)
            => _inner.GetMyTargetsAsync(userId, activeOnly, ct);

        public Task<List<UserLanguage>> GetMyNativesAsync(string userId, bool activeOnly = true, CancellationToken ct = default)
            => _inner.GetMyNativesAsync(userId, activeOnly, ct);

        public Task<List<UserLanguage>> GetMyGoodsAsync(string userId, bool activeOnly = true, CancellationToken ct = default)
            => _inner.GetMyGoodsAsync(userId, activeOnly, ct);

        public Task<UserLanguage> FindAsync(string userId, string languageCode, CancellationToken ct = default)
            => _inner.FindAsync(userId, languageCode, ct);

        public Task<List<UserLanguage>> GetAllAsync(string userId, CancellationToken ct = default)
            => _inner.GetAllAsync(userId, ct);

        public Task<List<UserLanguage>> GetNeedSyncAsync(string userId, CancellationToken ct = default)
            => _inner.GetNeedSyncAsync(userId, ct);

        /// <summary>
        /// UpsertLocalAsync, MarkSyncedAsync and UpsertRangeAsync write through the inner
        /// repository without enqueuing anything, unlike the methods in the writes section below.
        /// </summary>
        public Task UpsertLocalAsync(UserLanguage entity, CancellationToken ct = default)
            => _inner.UpsertLocalAsync(entity, ct);

        public Task MarkSyncedAsync(string key, DateTime syncedAt, CancellationToken ct = default)
            => _inner.MarkSyncedAsync(key, syncedAt, ct);

        public Task UpsertRangeAsync(IEnumerable<UserLanguage> entities, CancellationToken ct = default)
            => _inner.UpsertRangeAsync(entities, ct);

        public Task<UserLanguage> GetByUidAsync(string Uid, CancellationToken ct = default)
            => _inner.GetByUidAsync(Uid, ct);

        public Task<List<UserLanguage>> GetChangedListAsync(string userId, DateTime? since, CancellationToken ct = default)
            => Task.FromResult(new List<UserLanguage>());

        // ============================================================
        // WRITES — Upsert + toggle → Enqueue
        // ============================================================
        public async Task<UserLanguage> UpsertAsync(UserLanguage ulang, CancellationToken ct = default)
        {
            // The entry is enqueued only after the inner save returns, and it is built from the
            // returned row rather than the argument. If the inner call throws, nothing is queued.
            var saved = await _inner.UpsertAsync(ulang, ct);
            await EnqueueUpsertAsync(saved, ct);
            return saved;
        }

        public async Task SetActiveAsync(string userId, string languageCode, bool isActive, CancellationToken ct = default)
        {
            await _inner.SetActiveAsync(userId, languageCode, isActive, ct);
            // The row is read back after the change so the payload reflects the updated state. If
            // FindAsync returns null for that user and language, the change stays local and no
            // entry is queued.
            var ul = await _inner.FindAsync(userId, languageCode, ct);
            if (ul is not null) await EnqueueUpsertAsync(ul, ct);
        }

        public async Task MarkToDeleteAsync(string userId, string languageCode, CancellationToken ct = default)
        {
            // Deletion is a flag change, so the same read-back and Upsert enqueue used by
            // SetActiveAsync applies here.
            await _inner.MarkToDeleteAsync(userId, languageCode, ct);
            var ul = await _inner.FindAsync(userId, languageCode, ct);
            if (ul is not null) await EnqueueUpsertAsync(ul, ct);
        }

        public async Task TouchLastUsedAsync(string userId, string languageCode, DateTime? at = null, CancellationToken ct = default)
        {
            // A null timestamp is passed on unchanged, and whatever time the inner repository
            // records is what the read-back row carries into the payload.
            await _inner.TouchLastUsedAsync(userId, languageCode, at, ct);
            var ul = await _inner.FindAsync(userId, languageCode, ct);
            if (ul is not null) await EnqueueUpsertAsync(ul, ct);
        }

        private Task EnqueueUpsertAsync(UserLanguage ul, CancellationToken ct)
        {
            // A new Guid is generated on every call, so two enqueues of the same unchanged row
            // still produce payloads whose first values differ.
            var payload = new UserLanguageDto(
                Guid.NewGuid().ToString(),
                ul.Language,
                ul.IsTarget,
                ul.IsNative,
                ul.IsGood,
                ul.IsActive,
                ul.IsToDelete,
                ul.UpdatedAt);

            // For user "u1" and language "vi" the key is "u1|vi".
            var naturalKey = ul.UserId + "|" + ul.Language;
            return _queueRepo.EnqueueAsync(EntityName, ActionType, naturalKey, payload, ct);
        }
    }
}
