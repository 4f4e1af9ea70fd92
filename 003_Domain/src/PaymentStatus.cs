/// <summary>付款狀態</summary>
public enum PaymentStatus
{
    /// <summary>
    /// Numbering starts at 1, so a default 0 matches no named status.
    /// </summary>
    Pending = 1,
    Paid = 2,
    Failed = 3,
    Cancelled = 4,
    Expired = 5,
}
