using Zalrator.Domain.Entities;

namespace RenraVel.Services.Sync
{
    // --- 엔티티별 Sync 서비스의 계약 ---
    public interface IEntitySyncService
    {
        /// <summary>
        /// The name that identifies which queued actions this service handles.
        /// </summary>
        string EntityName { get; }
        /// <summary>
        /// 각 Sync 서비스가 자신이 담당하는 큐 아이템을 처리하는 유일한 책임을 가집니다.
        /// BackgroundSyncProcessor는 이 메서드만 호출합니다.
        ///
        /// Story:
        /// - 네트워크 오류가 나면 503,  PendingSyncException 던짐
        /// - dto/Item의 uid값이 캐시 등에 없으면 null을 신호로 판단 false 리턴
        /// - delete 액션의 경우 이미 로컬에 없고 서버에 400, 404이 감지되면 true 리턴
        /// </summary>
        Task<bool> ProcessActionAsync(SyncQueue queue, CancellationToken ct);

        /// <summary>
        /// 엔티티별 pull Sync 메서드
        /// </summary>
        Task<int> SyncFromRemoteAndNotifyAsync(string? scopeKey = null, Action? onRemoteUpdated = null, CancellationToken ct = default);
        /// <summary>
        /// Returns the number of rows pulled and does not notify the UI.
        /// </summary>
        Task<int> SyncFromRemoteAsync(string? scopeKey = null, CancellationToken ct = default);
    }

    // 업로드 진입점 계약 (PUSH)
    public interface IEntitySyncUpload<in TUploadDto>
    {
        // CloudReview 우선 시도, 실패 시 큐잉하는 PUSH 진입점
        Task EnqueueOrUploadAsync(string entityKey, TUploadDto dto, CancellationToken ct = default);
    }
}
