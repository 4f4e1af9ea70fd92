/*
 * String-equality converter for option buttons: true when the bound value's text equals the
 * parameter's text. Checking an option writes the parameter text back.
 */
using System.Globalization;
using Microsoft.Maui.Controls;

namespace RenraVel.Converters
{
    public class EqualsConverter : IValueConverter
    {

        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            return value?.ToString() == parameter?.ToString();
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            // The value must be a bool, because it is cast without a check. True writes the
            // parameter as a string, not as a typed value.
            return (bool)value! == false
                ? Binding.DoNothing
                : parameter?.ToString();
        }

    }
}
