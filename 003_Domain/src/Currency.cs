/// <summary>幣別</summary>
public enum Currency
{
    /// <summary>
    /// NTD is 0, so an unset Currency value defaults to NTD.
    /// </summary>
    NTD = 0,
    USD = 1,
}
