using System.Globalization;

namespace RenraVel.Converters;

/// <summary>
/// Passes a bool through as visibility; a null or non-bool value hides the element.
/// </summary>
public class BoolToIsVisibleConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => value is bool b && b;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => value is bool b && b;
}
