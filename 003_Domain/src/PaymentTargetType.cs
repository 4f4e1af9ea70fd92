/// <summary>付款標的類型</summary>
public enum PaymentTargetType
{
    /// <summary>
    /// Numbering starts at 1, so a default 0 names no target type.
    /// </summary>
    Subscription = 1,
    PointPackage = 2,
}
