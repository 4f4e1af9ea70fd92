/*
 * Snapshots a UserSubscription into a new UserSubscriptionHistory. It copies the plan, period,
 * status and payment tracking fields, and stamps a fresh id and the current UTC time.
 */
using Zalrator.Domain.Entities;
using System;

namespace Zalrator.Contracts.Extensions;

public static class UserSubscriptionExtensions
{
    // 將訂閱狀態轉換為歷史紀錄
    public static UserSubscriptionHistory ToHistory(this UserSubscription u)
    {
        // Each call generates a new GUID Uid, so recording the same subscription twice gives two
        // separate history entries. CreatedAt keeps the subscription's value, while UpdatedAt is
        // set to now.
        return new UserSubscriptionHistory
        {
            Uid = Guid.NewGuid().ToString(),
            UserId = u.UserId,
            PlanCode = u.PlanCode,
            Plan = u.Plan,
            PlanId = u.PlanId,

            // 核心時間標記
            StartedAt = u.StartedAt,
            EndedAt = u.EndedAt,

            Status = u.Status,
            IsAutoRenew = u.IsAutoRenew,

            // 金流追蹤欄位
            NewebPayCardToken = u.NewebPayCardToken,
            PaymentProvider = u.PaymentProvider,
            PaymentTransactionId = u.PaymentTransactionId,
            ExternalSubId = u.ExternalSubId,

            CreatedAt = u.CreatedAt,
            UpdatedAt = DateTimeOffset.UtcNow
        };
    }
}
