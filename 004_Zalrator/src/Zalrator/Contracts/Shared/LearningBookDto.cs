namespace Zalrator.Contracts.Shared;

/// <param name="LBUid">학습 모음 고유 식별자</param>
/// <param name="LangTarget">사용 언어 목표</param>
/// <param name="Title">모음 제목</param>
/// <param name="UserId">사용자 고유 ID</param>
/// <param name="Visibility">공개 범위 설정</param>
/// <param name="IsArchived">보관 처리 여부</param>
/// <param name="IsDeleted">삭제 처리 여부</param>
public record LearningBookDto(
    string LBUid,
    string LangTarget,
    string Title,
    string UserId,
    VisibilityLevel Visibility,
    bool IsArchived,
    bool IsDeleted
);
