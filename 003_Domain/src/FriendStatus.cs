/// <summary>好友狀態</summary>
public enum FriendStatus
{
    /// <summary>
    /// Pending is 0, so a new request defaults to Pending.
    /// </summary>
    Pending = 0,
    Accepted = 1,
    Rejected = 2,
    Blocked = 3,
    /// <summary>The link was ended (cancelled, rejected or removed).</summary>
    Cancelled = 4,
    /// <summary>No relation between the two users.</summary>
    None = 5,
}
