using Microsoft.Maui.Graphics;

namespace RenraVel.Helpers;

public static class VisibilityColorHelper
{
    /// <summary>
    /// Any unlisted level, including undefined enum values, shows gray.
    /// </summary>
    public static Color GetColor(VisibilityLevel visibility) => visibility switch
    {
        VisibilityLevel.MustRemember => Colors.Red,
        VisibilityLevel.SometimesForget => Colors.Yellow,
        VisibilityLevel.TryShowMeaning => Colors.Green,
        _ => Colors.Gray
    };
}
