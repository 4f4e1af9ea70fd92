using System.Globalization;

namespace RenraVel.Converters;

/// <summary>
/// True only when every bound value is the bool true; an empty list or any null / non-bool value
/// gives false.
/// </summary>
public class BoolAndConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        => values != null && values.Length > 0 && values.All(v => v is bool b && b);

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        => throw new NotImplementedException();
}
