/*
 * Produces a visibility flag: true for any non-null value except strings that are empty or
 * whitespace.
 */
using System.Globalization;

namespace RenraVel.Converters;

public class NullToIsVisibleConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => value is not null && (value is not string s || !string.IsNullOrWhiteSpace(s));

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotImplementedException();
}
