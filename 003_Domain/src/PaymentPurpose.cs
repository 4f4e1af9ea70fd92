/// <summary>付款用途</summary>
public enum PaymentPurpose
{
    /// <summary>
    /// SubscriptionStandard is 0, the default for an unset purpose.
    /// </summary>
    SubscriptionStandard = 0,
    SubscriptionPro = 1,
    CreditTopUp = 2,
}
