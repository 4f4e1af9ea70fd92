/// <summary>課程權限類型</summary>
public enum LessonAccessType
{
    /// <summary>
    /// Use is 0, so an unset access type reads as Use.
    /// </summary>
    Use = 0,
    ManageGrants = 1,
    Edit = 2,
    ViewAnalytics = 3,
}
