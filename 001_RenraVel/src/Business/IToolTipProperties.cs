namespace RenraVel.Business;

/// <summary>
/// Tooltip texts for a page's controls, looked up by the text (icon) the control shows.
/// </summary>
public interface IToolTipProperties
{
    /// <summary>The tooltip for a control showing <paramref name="shownText"/>, or null.</summary>
    string? GetToolTip(string? shownText);
}
