using System.Resources;
using RenraVel.Resources.Strings;

namespace RenraVel.Helpers;

/// <summary>
/// Text of the interface strings (AppResources) by key, in the language chosen by
/// <see cref="RenraVel.Services.LocalizationService.SetLanguage"/>.
/// </summary>
public static class LocalizationHelpers
{
    /// <summary>
    /// The string stored under <paramref name="key"/> for the current interface culture; the key
    /// itself when no resource holds it.
    /// </summary>
    public static string GetText(string key)
    {
        try
        {
            return AppResources.ResourceManager.GetString(key, AppResources.Culture) ?? key;
        }
        catch (MissingManifestResourceException)
        {
            // No compiled string table in the assembly: the key is the only text there is.
            return key;
        }
    }
}
