/*
 * Wraps the authentication endpoints on top of the shared IBaseApiClient, which does the HTTP work
 * and turns each reply into a ServiceResult. Most calls that answer with an AuthResponse take the
 * same path: post the request, and when the result succeeds with data, await TokenStore.SaveAsync
 * with that response and the same client before returning the result unchanged. RegisterAsync
 * stores only the nested auth part of its result. Login, register and refresh requests carry the
 * current device description from DeviceHelper. Calls returning JsonElement or bool,
 * GetProfileAsync and CreateSsoTicketAsync store nothing.
 */
using Zalrator.Contracts.Shared;
using RenraVel.Helpers;
using Microsoft.Maui.Storage;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;

namespace RenraVel.Services.Api
{
	public class AuthApiClient
    {
        /// <summary>
        /// Shared client; every request in this class goes through it, and it is also handed to
        /// TokenStore when a response is stored.
        /// </summary>
        private readonly IBaseApiClient _client;

        public AuthApiClient(IBaseApiClient client)
        {
            _client = client;
        }

		public async Task<ServiceResult<AuthResponse>> AutoRegisterAsync(string registerSource, CancellationToken ct)
		{
			// Posts the register source and device description; no user credentials are sent.
			var result = await _client.PostAsync<AuthResponse>("api/auth/auto-register",
											new AutoRegisterDto(registerSource, DeviceHelper.GetDeviceDto()), ct);

			// A success without data skips storage but is still returned to the caller as a
			// success.
			if (result.Success && result.Data != null)
			{
				await TokenStore.SaveAsync(result.Data, _client);
			}

			return result;
		}

		public async Task<ServiceResult<RegisterResult>> RegisterAsync(RegisterDto dto, CancellationToken ct = default)
		{
			// Overwrites any DeviceInfo the caller set, so the caller's DTO is changed by this
			// call.
			dto.DeviceInfo = DeviceHelper.GetDeviceDto();
			var result = await _client.PostAsync<RegisterResult>("api/auth/register", dto, ct);

			if (result.Success)
			{
				// Lưu ý: BE báo Success nhưng Data là null (DEV Mode), FE vẫn báo thành công
				// để chuyển sang bước nhập OTP bình thường.
				if (result.Data?.auth != null)
				{
					// Only the auth part of RegisterResult is stored; the rest of the result is
					// left to the caller.
					await TokenStore.SaveAsync(result.Data.auth, _client);
				}
			}
			return result;
		}

		public async Task<ServiceResult<AuthResponse>> LoginAsync(LoginDto dto, CancellationToken ct)
		{
			dto.DeviceInfo = DeviceHelper.GetDeviceDto();
			var result = await _client.PostAsync<AuthResponse>("api/auth/login", dto, ct);

			if (result.Success && result.Data != null)
			{
				// The save is awaited before returning, so the caller sees the result only after
				// the tokens have been handed over.
				await TokenStore.SaveAsync(result.Data, _client);
			}

			return result;
		}

		public async Task<ServiceResult<AuthResponse>> GuestLoginAsync(string guestId, CancellationToken ct)
		{
			// Uses the no-body overload; the guest id travels only as part of the URL path.
			var result = await _client.PostAsync<AuthResponse>($"api/auth/login-guest/{guestId}", ct);

			if (result.Success && result.Data != null)
			{
				await TokenStore.SaveAsync(result.Data, _client);
			}
			return result;
		}

		public async Task<ServiceResult<AuthResponse>> LoginByEmailAsync(LoginByEmailDto dto, CancellationToken ct)
		{
			dto.DeviceInfo = DeviceHelper.GetDeviceDto();
			var result = await _client.PostAsync<AuthResponse>($"api/auth/login-email", dto, ct);

			if (result.Success && result.Data != null)
			{
				await TokenStore.SaveAsync(result.Data, _client);
			}
			return result;
		}

		public async Task<ServiceResult<AuthResponse>> ChangePasswordAsync(ChangePasswordDto dto, CancellationToken ct)
		{
			// A password change answers with a fresh AuthResponse, which replaces the stored one
			// the same way a login does.
			var result = await _client.PostAsync<AuthResponse>("api/auth/change-password", dto, ct);

			if (result.Success && result.Data != null)
			{
				await TokenStore.SaveAsync(result.Data, _client);
			}
			return result;
		}

		public async Task<ServiceResult<System.Text.Json.JsonElement>> ForgetPasswordAsync(string email, CancellationToken ct)
		{
			var dto = new ForgetPasswordDto(email);
			// The reply is kept as a raw JsonElement and nothing is stored, as no tokens come back
			// from this request.
			return await _client.PostAsync<System.Text.Json.JsonElement>("api/auth/forgot-password", dto, ct);
		}


		public async Task<ServiceResult<AuthResponse>> ResetPasswordByCodeAsync(
			ResetPasswordByCodeDto dto,
			CancellationToken ct)
		{
			var result = await _client.PostAsync<AuthResponse>(
				"api/auth/reset-password-code",
				dto,
				ct);

			// Reset by code signs the user in directly: a successful reply is stored like a login.
			if (result.Success && result.Data is not null)
			{
				await TokenStore.SaveAsync(result.Data, _client);
			}

			return result;
		}

		public Task<ServiceResult<bool>> UpdateDisplayNameAsync(
	string displayName, CancellationToken ct = default)
		{
			var dto = new UpdateDisplayNameDto { DisplayName = displayName };
			// PATCH goes through PatchAsync, which serializes the DTO as JSON; the bool result is
			// passed back without storing anything.
			return _client.PatchAsync<bool>("/api/auth/me/display-name", dto, ct);
		}

		public Task<ServiceResult<AuthResponse>> GetProfileAsync(CancellationToken ct)
		{
			// Read-only: the profile comes back as an AuthResponse but is not stored, unlike the
			// login calls.
			return _client.GetAsync<AuthResponse>("api/auth/profile", ct);
		}

		public Task<ServiceResult<System.Text.Json.JsonElement>> RequestEmailConfirmAsync(string email, CancellationToken ct)
		{
			return _client.PostAsync<System.Text.Json.JsonElement>("api/auth/request-email-confirm", new RequestEmailDto(email), ct);
		}

		public async Task<ServiceResult<AuthResponse>> ConfirmEmailByCodeAsync(string userId, string code, CancellationToken ct)
		{
			// A confirmed email returns a session, which is stored like a login.
			var result = await _client.PostAsync<AuthResponse>("api/auth/confirm-email-code", new ConfirmByCodeDto(userId, code), ct);
			if (result.Success && result.Data != null)
			{
				await TokenStore.SaveAsync(result.Data, _client);
			}
			return result;
		}

		public async Task<ServiceResult<AuthResponse>> RefreshAsync(string refreshToken, CancellationToken ct)
		{
			// The device description is sent with the refresh token, and a successful reply is
			// stored in place of the old tokens.
			var result = await _client.PostAsync<AuthResponse>("api/auth/refresh", new RefreshDto(refreshToken, DeviceHelper.GetDeviceDto()), ct);
			if (result.Success && result.Data != null)
			{
				await TokenStore.SaveAsync(result.Data, _client);
			}
			return result;
		}

		// Tạo ticket SSO
		public Task<ServiceResult<SsoTicketDto>> CreateSsoTicketAsync(CancellationToken ct = default)
		{
			// Passing null as data means PostAsync sends the request with no body.
			return _client.PostAsync<SsoTicketDto>("api/auth/sso-ticket", null, ct);
		}
	}
}
