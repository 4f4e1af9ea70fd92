/*
 * Radio-style binding between an enum property and a per-option string parameter. Convert compares
 * by text, and ConvertBack parses the parameter as a VisibilityLevel.
 */
using System.Globalization;

namespace RenraVel.Converters
{
    public sealed class EnumEqualsConverter : IValueConverter
    {
        /// <summary>
        /// Compares ToString forms, so an enum value matches a parameter that spells its name, and
        /// null against null counts as equal.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value?.ToString() == parameter?.ToString();

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a true value writes back. False or an unparseable name returns
            // Binding.DoNothing, so the source keeps its value.
            if (value is true && parameter is string str &&
                Enum.TryParse(typeof(VisibilityLevel), str, out var result))
            {
                return result;
            }
            return Binding.DoNothing;
        }

    }
}
