/*
 * Wraps the admin member-management endpoints on the shared IBaseApiClient: paged member search,
 * the role list, replacing or toggling one user's roles, and member detail and subscription
 * history reads. Each method builds a path with its query string, makes one client call and
 * returns a ServiceResult. Role writes reduce the reply to Ok(true) or Fail(message), and search
 * reshapes the response into a tuple. The injected client is the only state.
 */
using RenraVel.Services.Api;
using Zalrator.Contracts.Shared;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace RenraVel.Services.Remote
{
    public sealed class AdminMembersApi : IAdminMembersApi
    {
        private readonly IBaseApiClient _client;

        public AdminMembersApi(IBaseApiClient client) => _client = client;

        public async Task<ServiceResult<(IReadOnlyList<MemberListItemDto> Items, bool HasMore)>> SearchAsync(
            string keyword, int page, int pageSize, CancellationToken ct)
        {
            // A null keyword becomes an empty string, and the keyword is URL-escaped, so "a&b" is
            // sent as a%26b and cannot split the query; page and pageSize go through unchecked.
            var path = $"api/admin/members?keyword={Uri.EscapeDataString(keyword ?? "")}&page={page}&pageSize={pageSize}";
            var r = await _client.GetAsync<MembersSearchResponse>(path, ct);
            // A successful call with no body is treated as a failure, so Ok is only built from a
            // non-null response.
            if (!r.Success || r.Data is null)
                return ServiceResult<(IReadOnlyList<MemberListItemDto>, bool)>.Fail(r.Message);

            return ServiceResult<(IReadOnlyList<MemberListItemDto>, bool)>.Ok(
                (r.Data.Items, r.Data.HasMore));
        }

        public async Task<ServiceResult<IReadOnlyList<RoleDto>>> GetRolesAsync(CancellationToken ct)
        {
            var r = await _client.GetAsync<IReadOnlyList<RoleDto>>("api/admin/roles", ct);
            // On success the client's own result is returned as is; on failure a new result
            // carrying only the message is built.
            return r.Success ? r : ServiceResult<IReadOnlyList<RoleDto>>.Fail(r.Message);
        }


        public async Task<ServiceResult<bool>> SetUserRolesAsync(
            string userId, IReadOnlyList<string> roles, CancellationToken ct)
        {
            var body = new { Roles = roles };
            // The reply body is parsed into a JsonElement and discarded; only Success decides the
            // result.
            var r = await _client.PutAsync<System.Text.Json.JsonElement>($"api/admin/users/{userId}/roles", body, ct);
            return r.Success ? ServiceResult<bool>.Ok(true) : ServiceResult<bool>.Fail(r.Message);
        }

        public async Task<ServiceResult<bool>> ToggleUserRoleAsync(
            string userId, string role, bool assign, CancellationToken ct)
        {
            var body = new { Role = role, Assign = assign };
            // Same shape as the PUT above, but it sends a single role with an assign flag through
            // PATCH.
            var r = await _client.PatchAsync<System.Text.Json.JsonElement>($"api/admin/users/{userId}/roles", body, ct);
            return r.Success ? ServiceResult<bool>.Ok(true) : ServiceResult<bool>.Fail(r.Message);
        }

        /// <summary>
        /// Both enum filters are sent as their integer values and default to None.
        /// </summary>
        public Task<ServiceResult<MemberDetailDto>> GetAdminDetailAsync(
            string userId, int page,int pageSize = 10, GroupByDate groupBy = GroupByDate.None, CreditSource source = CreditSource.None, CancellationToken ct = default)
            => _client.GetAsync<MemberDetailDto>(
                $"/api/admin/members/{userId}/admin_detail?page={page}&pageSize={pageSize}&groupBy={(int)groupBy}&source={(int)source}", ct);

        public Task<ServiceResult<MemberDetailDto>> GetDetailAsync(
            string userId, int page, int pageSize = 10, CancellationToken ct = default)
            => _client.GetAsync<MemberDetailDto>(
                $"/api/admin/members/{userId}/detail?page={page}&pageSize={pageSize}", ct);

        public async Task<ServiceResult<MyProfileSubscriptionHistoryDto>> GetSubscriptionHistoryAsync(
            CancellationToken ct = default)
        {
            return await _client.GetAsync<MyProfileSubscriptionHistoryDto>(
                "/api/admin/members/subscriptions/history", ct);
        }
    }

}
