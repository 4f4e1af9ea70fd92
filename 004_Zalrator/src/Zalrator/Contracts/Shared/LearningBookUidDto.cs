namespace Zalrator.Contracts.Shared;

/// <summary>
/// 학습 모음 식별자 응답 수신용 DTO
/// </summary>
/// <param name="LBUid">학습 모음 고유 식별자</param>
public record LearningBookUidDto(
    string LBUid
);
