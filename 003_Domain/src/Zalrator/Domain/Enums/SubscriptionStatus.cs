/*
 * Pending is 0 here, unlike the global SubscriptionStatus, where 0 is None and Pending is 1.
 */
namespace Zalrator.Domain.Enums
{
    /// <summary>訂閱狀態</summary>
    public enum SubscriptionStatus
    {
        Pending = 0,
        Active = 1,
        Expired = 2,
        Cancelled = 3,
    }
}
