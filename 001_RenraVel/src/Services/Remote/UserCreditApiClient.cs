/*
 * Wraps the backend's two credit operations for one user: reading the point balance and adding or
 * subtracting points. Both post through the shared IBaseApiClient and convert its result into a
 * ServiceResult, keeping only the message on failure.
 */
using RenraVel.Services.Api;
using Zalrator.Contracts.Shared;
using System.Net.Http.Json;
using System.Text.Json;

namespace RenraVel.Services.Remote;

/// <summary>🆕
/// 點數餘額 / 加扣點 client 實作。
/// 後端是 POST api/usercredit/{userId}/balance 與 /adjust。
/// 金額一律 int。
/// </summary>
public class UserCreditApiClient : IUserCreditApiClient
{
    private readonly IBaseApiClient _client;

    public UserCreditApiClient(IBaseApiClient client)
    {
        _client = client;
    }

    public async Task<ServiceResult<int>> GetBalanceAsync(string userId, CancellationToken ct)
    {
        // The request has no body; the user id goes into the path, and the returned integer
        // becomes Data.
        var result = await _client.PostAsync<int>($"api/usercredit/{userId}/balance", ct: ct);

        return result.Success
            ? ServiceResult<int>.Ok(result.Data, null)
            : ServiceResult<int>.Fail(result.Message);
    }

    /// <summary>🆕
    /// 加扣點（delta 輕量語意）。Success 與否只看呼叫結果，不讀取回傳的 data。
    /// </summary>
    public async Task<ServiceResult<bool>> AdjustPointsAsync(
        string userId,
        int delta,
        string reason,
        string? notes,
        CancellationToken ct)
    {
        var req = new { delta, reason, notes };
        // Reading the response as JsonElement accepts any JSON shape, since only Success decides
        // the outcome.
        var result = await _client.PostAsync<JsonElement>($"api/usercredit/{userId}/adjust", req, ct);

        return result.Success
            ? ServiceResult<bool>.Ok(true, null)
            : ServiceResult<bool>.Fail(result.Message);
    }
}
