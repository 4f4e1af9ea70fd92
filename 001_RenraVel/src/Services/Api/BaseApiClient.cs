/*
 * Turns calls on the "Cloud" HttpClient into ServiceResult values. Each verb method serializes its
 * body, sends it and hands the response to ReadAsync, which reads the error message from the body
 * or unwraps the success payload. SendRawAsync returns the raw response and, when sending throws
 * UnauthorizedAccessException, refreshes the token through RefreshTokenAsync and PostNoRetryAsync,
 * then resends a cloned request.
 */
using Zalrator.Contracts.Shared;
using RenraVel.Helpers;
using System.Net.Http;
using System.Text.Json;

namespace RenraVel.Services.Api
{
	public class BaseApiClient : IBaseApiClient
	{
		private readonly HttpClient _client;
		public string? AccessToken { get; set; }
		/// <summary>
		/// Case-insensitive options used by Post, PostNoRetry, Patch and both deserializations in
		/// ReadAsync.
		/// </summary>
		private readonly JsonSerializerOptions _options = new()
		{
			PropertyNameCaseInsensitive = true
		};

		/// <summary>
		/// Used only by PutAsync, so PUT bodies can serialize differently from POST and PATCH
		/// bodies.
		/// </summary>
		private readonly JsonSerializerOptions _json = JsonOptions.Web;

		public BaseApiClient(IHttpClientFactory factory)
		{
			_client = factory.CreateClient("Cloud");
		}

		public static string? ExtractExceptionMessage(string input)
		{
			if (string.IsNullOrEmpty(input)) return null;
			// Example: "System.Exception: Bad input\r\n at X" captures "Bad input\r", and the cut
			// below gives "Bad input"; text without the marker returns null.
			var match = System.Text.RegularExpressions.Regex.Match(input, @"System\.Exception:\s*(.+)");
			if (match.Success)
			{
				var msg = match.Groups[1].Value;
				var idx = msg.IndexOfAny(new[] { '\r', '\n' });
				return idx < 0 ? msg : msg[..idx];
			}
			return null;
		}

		public async Task<ServiceResult<T>> GetAsync<T>(string uri, CancellationToken ct = default)
		{
			var resp = await _client.GetAsync(uri, ct);
			return await ReadAsync<T>(resp, ct);
		}

		public async Task<ServiceResult<T>> PostAsync<T>(string uri, object? data = null, CancellationToken ct = default)
		{
			// A null data object sends the POST with no body at all.
			var content = data is not null ? data.ToJsonContent(_options) : null;
			var resp = await _client.PostAsync(uri, content, ct);
			return await ReadAsync<T>(resp, ct);
		}

		/// <summary>
		/// Bản sao của PostAsync dành riêng cho Refresh Token.
		/// KHÔNG kích hoạt RefreshTokenAsync phía trong để tránh lặp vô tận (StackOverflow / Hang UI).
		/// </summary>
		public async Task<ServiceResult<T>> PostNoRetryAsync<T>(string uri, object? data = null, CancellationToken ct = default)
		{
			// Any exception other than cancellation is turned into a "Network error" result;
			// cancellation and timeouts are passed on to the refresh caller.
			try
			{
				var content = data is not null ? data.ToJsonContent(_options) : null;
				using var response = await _client.PostAsync(uri, content, ct);
				return await ReadAsync<T>(response, ct);
			}
			catch (OperationCanceledException)
			{
				throw;
			}
			catch (Exception ex)
			{
				System.Console.WriteLine($"PostNoRetryAsync error: {ex.Message}");
				return ServiceResult<T>.Fail("Network error");
			}
		}

		public Task<ServiceResult<TResponse>> PostAsync<TResponse>(string uri, CancellationToken ct = default)
		   => PostAsync<TResponse>(uri, data: null, ct);

		public async Task<ServiceResult<T>> PutAsync<T>(string uri, object data, CancellationToken ct = default)
		{
			var content = data is null ? null : data.ToJsonContent(_json);

			using var resp = await _client.PutAsync(uri, content, ct);
			return await ReadAsync<T>(resp, ct);
		}


		public async Task<ServiceResult<T>> PatchAsync<T>(string uri, object data, CancellationToken ct = default)
		{
			// PATCH is built as an explicit request message with UTF-8 JSON content.
			var json = JsonSerializer.Serialize(data, _options);
			var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");

			var request = new HttpRequestMessage(new HttpMethod("PATCH"), uri)
			{
				Content = content
			};

			using var response = await _client.SendAsync(request, ct);
			return await ReadAsync<T>(response, ct);
		}

		public async Task<ServiceResult<T>> DeleteAsync<T>(string uri, CancellationToken ct = default)
		{
			using var resp = await _client.DeleteAsync(uri, ct);
			return await ReadAsync<T>(resp, ct);
		}

		public async Task<ServiceResult<byte[]>> GetBytesAsync(string uri, CancellationToken ct = default)
		{
			using var response = await _client.GetAsync(uri, ct);

			// Code holds the status name, such as "NotFound", and Message holds the body's "error"
			// value or null.
			if (!response.IsSuccessStatusCode)
			{
				var errorJson = await response.Content.ReadAsStringAsync(ct);
				return new ServiceResult<byte[]>
				{
					Success = false,
					Code = response.StatusCode.ToString(),
					Message = TryGetErrorMessage(errorJson)
				};
			}

			// Success returns the raw bytes with no envelope parsing.
			var bytes = await response.Content.ReadAsByteArrayAsync(ct);
			return ServiceResult<byte[]>.Ok(bytes, null);
		}

		/// <summary>
		/// Gửi request thô (raw) dùng chung HttpClient, tự xử lý Auto-Refresh 401.
		/// Phù hợp dùng cho streaming response (Server-Sent Events).
		/// </summary>
		public async Task<HttpResponseMessage> SendRawAsync(HttpRequestMessage request, HttpCompletionOption option, CancellationToken ct = default)
		{
			try
			{
				// Only an UnauthorizedAccessException thrown while sending starts a refresh; if
				// the refresh fails, that same exception is rethrown.
				return await _client.SendAsync(request, option, ct);
			}
			catch (UnauthorizedAccessException)
			{
				var refreshed = await RefreshTokenAsync(ct);
				if (!refreshed) throw;

				// A copy of the request message is sent again after the refresh.
				return await _client.SendAsync(CloneRequest(request), option, ct);
			}
		}

		private async Task<bool> RefreshTokenAsync(CancellationToken ct = default)
		{
			try
			{
				// With no stored refresh token, returns false without sending any request.
				var refreshToken = await Microsoft.Maui.Storage.SecureStorage.Default.GetAsync("app_refresh_token");
				if (string.IsNullOrEmpty(refreshToken)) return false;

				var result = await PostNoRetryAsync<AuthResponse>("api/auth/refresh", new RefreshDto(refreshToken, DeviceHelper.GetDeviceDto()), ct);

				if (!result.Success || result.Data == null)
				{
					// A rejected refresh wipes all stored tokens, so the user must sign in again;
					// server errors and network failures keep them.
					var transient = result.Message == "Network error"
						|| (Enum.TryParse<System.Net.HttpStatusCode>(result.Code, out var status) && (int)status >= 500);
					// Example: Code "InternalServerError" parses to 500 and the tokens are kept;
					// "BadRequest", or a null Code from an "Empty response" failure, counts as a
					// rejection and the tokens are cleared.
					if (!transient) await TokenStore.ClearAsync();
					return false;
				}

				// Stored with this instance as the client, like the saves in AuthApiClient.
				await TokenStore.SaveAsync(result.Data, this);
				return true;
			}
			catch (OperationCanceledException)
			{
				throw;
			}
			catch (Exception ex)
			{
				System.Console.WriteLine($"RefreshTokenAsync error: {ex.Message}");
				// Unlike the result check above, any unexpected exception clears the tokens.
				await TokenStore.ClearAsync();
				return false;
			}
		}

		private static HttpRequestMessage CloneRequest(HttpRequestMessage request)
		{
			// A request message cannot be sent twice, so a new one is built; the content object
			// itself is reused, not copied.
			var clone = new HttpRequestMessage(request.Method, request.RequestUri)
			{
				Content = request.Content,
				Version = request.Version,
				VersionPolicy = request.VersionPolicy
			};
			foreach (var header in request.Headers)
				clone.Headers.TryAddWithoutValidation(header.Key, header.Value);
			return clone;
		}

		private async Task<ServiceResult<T>> ReadAsync<T>(HttpResponseMessage response, CancellationToken ct)
		{
			// The body is read before the status check so error responses can still give their
			// message.
			var json = await response.Content.ReadAsStringAsync(ct);

			if (!response.IsSuccessStatusCode)
			{
				return new ServiceResult<T>
				{
					Success = false,
					Code = response.StatusCode.ToString(),
					Message = TryGetErrorMessage(json) // 👈 trả đúng message backend
				};
			}

			if (string.IsNullOrWhiteSpace(json))
				return ServiceResult<T>.Fail("Empty response");

			try
			{
				var result = JsonSerializer.Deserialize<ServiceResult<T>>(json, _options);
				// An envelope is accepted only if Success is true or Message is set; a plain
				// payload like {"id":1} parses with neither, so it falls through to the direct
				// parse below.
				if (result is not null && (result.Success || result.Message != null))
				{
					return result;
				}
			}
			catch (JsonException)
			{
			}

			try
			{
				// A body of literal null deserializes to null and gives "No data returned."
				var data = JsonSerializer.Deserialize<T>(json, _options);
				return data is not null
					? ServiceResult<T>.Ok(data)
					: ServiceResult<T>.Fail("No data returned.");
			}
			catch (JsonException ex)
			{
				return ServiceResult<T>.Fail("Invalid JSON format: " + ex.Message);
			}
		}

		private static string? TryGetErrorMessage(string json)
		{
			try
			{
				// Invalid JSON, a missing "error" property or a non-string value all end in null,
				// as GetString's exception is caught too.
				using var doc = JsonDocument.Parse(json);
				if (doc.RootElement.TryGetProperty("error", out var err))
					return err.GetString();
			}
			catch { }
			return null;
		}
	}
}
