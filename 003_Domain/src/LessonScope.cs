/// <summary>課程範圍</summary>
public enum LessonScope
{
    /// <summary>
    /// None is 0, the unset scope.
    /// </summary>
    None = 0,
    /// <summary>綜合</summary>
    Mixed = 1,
    /// <summary>[公告] 官方-全員</summary>
    Official = 2,
    /// <summary>個人</summary>
    Authored = 3,
    /// <summary>出版商的課程</summary>
    Published = 4,
}
