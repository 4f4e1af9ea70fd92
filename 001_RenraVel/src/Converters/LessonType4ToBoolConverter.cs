/*
 * Turns a bound integer into a boolean that is true only for the value 4.
 */
using System.Globalization;

namespace RenraVel.Converters;

public class LessonType4ToBoolConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => value is int i && i == 4;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotImplementedException();
}
