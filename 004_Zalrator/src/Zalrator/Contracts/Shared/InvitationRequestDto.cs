namespace Zalrator.Contracts.Shared;

/// <summary>
/// 초대 보상 요청 수신용 DTO
/// </summary>
/// <param name="Email">초대할 사람의 이메일 주소</param>
public record InvitationRequestDto(
    string Email
);
