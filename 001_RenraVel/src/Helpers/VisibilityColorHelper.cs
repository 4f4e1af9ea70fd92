using Microsoft.Maui.Graphics;

namespace RenraVel.Helpers;

public static class VisibilityColorHelper
{
    /// <summary>
    /// Maps visibility to a badge color: private is red, invite-only is yellow, public is green,
    /// and any other value is gray.
    /// </summary>
    public static Color GetColor(VisibilityLevel visibility) => visibility switch
    {
        VisibilityLevel.Private => Colors.Red,
        VisibilityLevel.InviteOnly => Colors.Yellow,
        VisibilityLevel.Public => Colors.Green,
        _ => Colors.Gray
    };
}
