using System.Globalization;

namespace RenraVel.Converters;

/// <summary>
/// True when the bound value is a non-empty string (e.g. a recording path exists).
/// </summary>
public class StringNotNullOrEmptyConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => value is string s && !string.IsNullOrEmpty(s);

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotImplementedException();
}
