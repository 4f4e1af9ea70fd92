using Zalrator.Domain.Entities;
using System.Threading.Tasks;

namespace Zalrator.Domain.Interfaces;

/// <summary>
/// Target, native and other languages per user, held both locally and remotely for syncing.
/// </summary>
public interface IUserLanguageRepository
{
    Task<List<UserLanguage>> GetMyTargetsAsync(string userId, bool activeOnly = true, CancellationToken ct = default);
    Task<List<UserLanguage>> GetMyNativesAsync(string userId, bool activeOnly = true, CancellationToken ct = default);
    /// <summary>
    /// Returns the user's list of good languages; the trailing comment describes FindAsync, not
    /// this method.
    /// </summary>
    Task<List<UserLanguage>> GetMyGoodsAsync(string userId, bool activeOnly = true, CancellationToken ct = default);    // 사용자의 특정 언어(ReferenceLanguage) 조회 (없으면 null)
    /// <summary>
    /// Returns null when the user has no row for that language code.
    /// </summary>
    Task<UserLanguage?> FindAsync(string userId, string languageCode, CancellationToken ct = default);    // 추가 또는 갱신(없으면 Add, 있으면 Update) — 필요시 사용
    /// <summary>
    /// Adds the row when it is missing and updates it otherwise.
    /// </summary>
    Task<UserLanguage> UpsertAsync(UserLanguage ulang, CancellationToken ct = default);    // 활성/비활성 토글
    /// <summary>
    /// Sets the active flag, which the Get methods filter on when activeOnly is true.
    /// </summary>
    Task SetActiveAsync(string userId, string languageCode, bool isActive, CancellationToken ct = default);    // 삭제 대신 "삭제 예정" 표시(운영정책에 맞춰 사용)
    /// <summary>
    /// Marks the row for deletion instead of removing it, so the mark can still be synced.
    /// </summary>
    Task MarkToDeleteAsync(string userId, string languageCode, CancellationToken ct = default);    // 마지막 사용 시각 업데이트(임의 시각 지정 가능)
    /// <summary>
    /// When at is null, the implementation chooses the time.
    /// </summary>
    Task TouchLastUsedAsync(string userId, string languageCode, DateTime? at = null, CancellationToken ct = default);
    // ✅ 전체 조회 (원격)
    Task<List<UserLanguage>> GetAllAsync(string userId, CancellationToken ct = default);
    // ✅ 미동기화 목록(로컬 전용)
    Task<List<UserLanguage>> GetNeedSyncAsync(string userId, CancellationToken ct = default);
    // ✅ 업서트/뗀 SyncedAt (로컬 전용)
    Task UpsertLocalAsync(UserLanguage entity, CancellationToken ct = default);
    /// <summary>
    /// Stamps one row, identified by key, as synced at the given time.
    /// </summary>
    Task MarkSyncedAsync(string key, DateTime syncedAt, CancellationToken ct = default);
    // ✅ 배치 업서트 (병합 전용 - 로컬 전용)
    Task UpsertRangeAsync(IEnumerable<UserLanguage> entities, CancellationToken ct = default);
    Task<UserLanguage?> GetByUidAsync(string Uid, CancellationToken ct = default);
    Task<List<UserLanguage>> GetChangedListAsync(string userId, DateTime? since, CancellationToken ct = default);
}
