using Zalrator.Contracts.Shared;

namespace RenraVel.Services.Sync
{
    // 전용 계약 (문장 보드 저장 같은 단일 액션에 유용)
    public interface ILearningItemSyncService : IEntitySyncService
    {
        /// <summary>
        /// Keyed by itemUid, so repeated calls for one item upsert the same item.
        /// </summary>
        Task EnqueueOrUpsertAsync(string itemUid, LearningItemDto dto, CancellationToken ct = default);   // Item 전용
        /// <summary>
        /// Sets or clears the archived state of the item.
        /// </summary>
        Task EnqueueOrSetArchivedAsync(string itemUid, bool isArchived, CancellationToken ct = default); // Pin + Archived
    }
}
