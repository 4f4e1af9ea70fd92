/*
 * Highlights the theme button whose parameter text equals the bound selected theme: Gold for the
 * match, LightGray for all others.
 */
using System.Globalization;

namespace RenraVel.Converters;
public class ThemeToColorConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        var selectedTheme = value?.ToString();
        var buttonTheme = parameter?.ToString();
        // Both sides compare as strings, so an enum theme matches its name, and two nulls also
        // count as a match.
        return selectedTheme == buttonTheme
            ? Colors.Gold
            : Colors.LightGray;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => null;
}
