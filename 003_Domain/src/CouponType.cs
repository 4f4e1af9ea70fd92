/// <summary>優惠券類型</summary>
public enum CouponType
{
    /// <summary>
    /// None is 0, so a default CouponType value means None.
    /// </summary>
    None = 0,
    Percentage = 1,
    FixedAmount = 2,
    BonusPoints = 3,
}
