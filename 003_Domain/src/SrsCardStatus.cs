/// <summary>SRS 卡片狀態</summary>
public enum SrsCardStatus
{
    /// <summary>
    /// New is 0, so a new card defaults to New.
    /// </summary>
    New = 0,
    Learning = 1,
    ToReview = 2,
}
