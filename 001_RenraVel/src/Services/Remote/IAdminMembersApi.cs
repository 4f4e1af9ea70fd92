using Zalrator.Domain.Entities;
using Zalrator.Contracts.Shared;

namespace RenraVel.Services.Remote;

/// <summary>
/// Admin member management, where every call returns a ServiceResult.
/// </summary>
public interface IAdminMembersApi
{
    /// <summary>
    /// Paged search, and HasMore tells the caller whether a further page exists.
    /// </summary>
    Task<ServiceResult<(IReadOnlyList<MemberListItemDto> Items, bool HasMore)>> SearchAsync(string keyword, int page, int pageSize, CancellationToken ct);

    /// <summary>
    /// Lists the roles that the toggle and set calls can assign.
    /// </summary>
    Task<ServiceResult<IReadOnlyList<RoleDto>>> GetRolesAsync(CancellationToken ct);

    // 예비 기능 – 선택 구현 (서버에서 일괄 설정)
    Task<ServiceResult<bool>> SetUserRolesAsync(string userId, IReadOnlyList<string> roles, CancellationToken ct);

    // 체크박스 단건 토글용 API
    Task<ServiceResult<bool>> ToggleUserRoleAsync(string userId, string role, bool assign, CancellationToken ct);
    // Adming Member Detail(통합)
    Task<ServiceResult<MemberDetailDto>> GetAdminDetailAsync(string userId, int page, int pageSize = 10, GroupByDate groupBy = GroupByDate.ByDay, CreditSource source = CreditSource.None, CancellationToken ct = default);

    // MemberDetail DTO (서버에서 한 번에 마련)
    Task<ServiceResult<MemberDetailDto>> GetDetailAsync(string userId, int page, int pageSize = 10, CancellationToken ct = default);
    
    // 🔎 특정 회원의 구독 내역 (viewer 용) - 표준 응답 포맷
    Task<ServiceResult<MyProfileSubscriptionHistoryDto>> GetSubscriptionHistoryAsync(CancellationToken ct = default);

}
