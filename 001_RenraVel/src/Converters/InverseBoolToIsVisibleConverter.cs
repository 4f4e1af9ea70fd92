using System.Globalization;

namespace RenraVel.Converters;

/// <summary>
/// Shows the element while the bound bool is false; a null or non-bool value shows it.
/// </summary>
public class InverseBoolToIsVisibleConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => value is bool b ? !b : true;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => value is bool b ? !b : false;
}
