using Zalrator.Contracts.Shared;

namespace RenraVel.Services.Remote;

/// <summary>
/// Batch upserts to the CloudReview service, returning per-batch results.
/// </summary>
public interface ICloudReviewApi
{
    /// <summary>
    /// A batch result may report partial success, so check it before treating every item as stored.
    /// </summary>
    Task<UpsertBatchResultDto> UpsertHistoriesAsync(IReadOnlyList<FlashcardHistoryUpsertDto> dtos, CancellationToken ct);
    Task<UpsertBatchResultDto> UpsertSrsAsync(IReadOnlyList<SrsStateUpsertDto> dtos, CancellationToken ct);

    /// <summary>
    /// SavedSense 다건 일괄 업서트(CloudReview).
    /// - Envelope 이후 각 아이템의 결과를 포함해 반환합니다.
    /// - 실패해도 전체를 중단하지 않고 Results에 개별 메시지를 담습니다.
    /// </summary>
    Task<UpsertSavedSensesResponse?> UpsertSavedSensesAsync(List<SavedSenseUpsertDto> dtos, CancellationToken ct);
}
