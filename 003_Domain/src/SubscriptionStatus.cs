/// <summary>訂閱狀態</summary>
public enum SubscriptionStatus
{
    /// <summary>
    /// Numbers differ from Zalrator.Domain.Enums.SubscriptionStatus, where Active is 1, not 2.
    /// </summary>
    None = 0,
    Pending = 1,
    Active = 2,
    Cancelled = 3,
    Expired = 4,
}
