/*
 * Repository contract for coupon codes: look a code up, insert or update it, and change its use
 * count. TryConsumeAsync and TryReleaseAsync return a bool that tells the caller whether the
 * stored count changed.
 */
using Zalrator.Domain.Entities;

namespace Zalrator.Domain.Interfaces
{
    public interface ICouponRepository
    {
        /// <summary>
        /// The nullable result allows null to come back for a code lookup.
        /// </summary>
        Task<CouponCode?> GetByCodeAsync(string code, CancellationToken ct = default);
        Task UpsertAsync(CouponCode entity, CancellationToken ct = default);

        // 扣次數：只有還有名額且狀態 Active 才會成功 +1
        // 回傳 true=成功、false=沒更新(次數滿/已失效)
        Task<bool> TryConsumeAsync(string code, DateTimeOffset now, CancellationToken ct = default);
        Task<bool> TryReleaseAsync(string code, CancellationToken ct = default);
    }
}
