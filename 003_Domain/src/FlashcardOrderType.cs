/// <summary>字卡排序方式</summary>
public enum FlashcardOrderType
{
    /// <summary>
    /// TimeAsc is 0, the default value when no order is set.
    /// </summary>
    TimeAsc = 0,
    TimeDesc = 1,
    Random = 2,
}
