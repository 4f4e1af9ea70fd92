using System;
using Zalrator.Domain.Enums;

namespace Zalrator.Contracts.Shared;

/// <summary>
/// 초대 현황 요약 응답 DTO
/// </summary>
/// <param name="ReferralUid">초대 레코드 고유 식별자</param>
/// <param name="InviteeEmail">피초대자 이메일</param>
/// <param name="Code">발급된 초대 코드</param>
/// <param name="Status">초대 현황 상태</param>
/// <param name="CreatedAt">초대 생성일시 (UTC)</param>
/// <param name="RegisteredAt">가입 완료 일시 (UTC)</param>
/// <param name="InviterRewardGranted">초대자 보상 처리 여부</param>
/// <param name="InviteeRewardGranted">초대받은 자 보상 처리 여부</param>
public record InvitationSummaryDto(
  string ReferralUid,
  string InviteeEmail,
  string Code,
  InvitationStatus Status,
  DateTime CreatedAt,
  DateTime? RegisteredAt,
  bool InviterRewardGranted,
  bool InviteeRewardGranted
);
