using Zalrator.Contracts.Shared;

namespace RenraVel.Services.Api;

/// <summary>
/// Low-level auth client dedicated to refresh token flow.
/// Kept separate to avoid Refit interface DIM/inference issues related to [JsonBody] + CancellationToken.
/// </summary>
public interface IAuthRefreshClient
{
    /// <summary>
    /// The result is wrapped in ServiceResult, so a failed refresh comes back in the result rather
    /// than as a thrown exception.
    /// </summary>
    Task<ServiceResult<AuthResponse>> RefreshAsync(string refreshToken, CancellationToken ct);
}
