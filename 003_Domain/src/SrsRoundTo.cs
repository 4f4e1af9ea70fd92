/// <summary>How SrsSetting.RoundTo rounds a due time (SrsStateLocalService).</summary>
public enum SrsRoundTo
{
    Minute = 0,
    Hour = 1,
    Day = 2,
}
