using Zalrator.Contracts.Shared;
using RenraVel.Services.Sync;
using System.Threading;

namespace RenraVel.Services.Api;

/// <summary>
/// Decides the account status at startup from the stored refresh token.
/// </summary>
public sealed class AuthSessionManager
{
	private readonly AuthApiClient _authApi;
	private readonly IBaseApiClient _apiClient;

	public AuthSessionManager(AuthApiClient authApi, IBaseApiClient apiClient)
	{
		_authApi = authApi;
		_apiClient = apiClient;
	}

	// Trả về status để UI/AppShell quyết định điều hướng
	public async Task<AccountStatus> TryRefreshOnlineAsync(string refreshToken, CancellationToken ct = default)
	{
		// 1. Kiểm tra mạng trước khi gọi
		if (!NetworkService.IsOnline)
		{
			// Không có mạng -> Trả về Active luôn để cho phép vào offline mode.
			return AccountStatus.Active;
		}

		// 2. Kiểm tra chuỗi rỗng (Thiết bị mới cài app)
		if (string.IsNullOrWhiteSpace(refreshToken))
		{
			// Trả về Active để cho phép vào app dưới dạng Guest/Chưa đăng nhập
			return AccountStatus.Active;
		}

		// A successful refresh also stores the new tokens through AuthApiClient.
		var r = await _authApi.RefreshAsync(refreshToken, ct);

		// 3. Nếu Refresh Token hết hạn hoặc bị từ chối
		if (!r.Success || r.Data == null)
		{
			// Any failure, including a network error answered by the server, is treated as an
			// expired session.
			return AccountStatus.Unauthorized;
		}

		// The server can still return a non-Active status, such as a locked account, on a valid
		// refresh.
		return r.Data.Status;
	}
}
