/*
 * Reads a user's credit balance and adjusts it by a signed delta, with a reason and optional
 * notes.
 */
using System.Threading;
using System.Threading.Tasks;
using Zalrator.Contracts.Shared;

namespace RenraVel.Services.Remote;

public interface IUserCreditApiClient
{
    Task<ServiceResult<int>> GetBalanceAsync(string userId, CancellationToken ct = default);
    // 현재 건수 변경 메서드
    Task<ServiceResult<bool>> AdjustPointsAsync(string userId, int delta, string reason, string? notes, CancellationToken ct);
}
