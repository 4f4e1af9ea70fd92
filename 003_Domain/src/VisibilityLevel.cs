/// <summary>可見範圍</summary>
public enum VisibilityLevel
{
    /// <summary>
    /// Visibility widens from Private 1 to Public 3, and None is 0.
    /// </summary>
    None = 0,
    Private = 1,
    InviteOnly = 2,
    Public = 3,
}
