using System.Globalization;

namespace RenraVel.Converters;

/// <summary>
/// Size of a pane of the two-pane host from IsSinglePane: the "Main" pane always takes the star
/// size; the "Second" pane takes the star size in two-pane mode and 0 in single-pane mode.
/// The host page recomputes exact sizes on layout.
/// </summary>
public class PaneWidthConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        bool isSinglePane = value is bool b && b;
        bool isSecond = string.Equals(parameter as string, "Second", StringComparison.OrdinalIgnoreCase);
        if (isSecond && isSinglePane)
            return new GridLength(0);
        return GridLength.Star;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotImplementedException();
}
