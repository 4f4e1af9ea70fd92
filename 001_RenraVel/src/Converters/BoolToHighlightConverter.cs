/*
 * Multi-binding converter that turns the first bound value into a background brush: a fixed hex
 * colour when it is true, transparent otherwise. Any later values are ignored.
 */
using System.Globalization;

namespace RenraVel.Converters
{
    public class BoolToHighlightConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // An empty values array or a non-bool first value gives the transparent brush instead
            // of an index error.
            bool isHighlighted =
                values.Length > 0 &&
                values[0] is bool b &&
                b;

            return isHighlighted
                ? new SolidColorBrush(Color.FromRgba("#2D88C6"))
                : new SolidColorBrush(Colors.Transparent);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
            => throw new NotImplementedException();
    }
}
