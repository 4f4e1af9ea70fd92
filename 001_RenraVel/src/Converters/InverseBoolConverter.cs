/*
 * Negates a bound boolean for XAML bindings.
 */
using System.Globalization;

namespace RenraVel.Converters
{
    public class InverseBoolConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is bool b ? !b : true;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotImplementedException();

    }
}
