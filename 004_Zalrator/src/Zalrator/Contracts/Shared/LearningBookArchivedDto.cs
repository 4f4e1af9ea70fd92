namespace Zalrator.Contracts.Shared;

/// <summary>
/// 보관 상태 토글 응답 DTO
/// </summary>
/// <param name="LBUid">학습 모음 고유 식별자</param>
/// <param name="IsArchived">보관 여부</param>
public record LearningBookArchivedDto(
    string LBUid,
    bool IsArchived
);
