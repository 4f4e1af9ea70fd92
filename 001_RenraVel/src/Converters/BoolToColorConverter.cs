/*
 * Maps a bound boolean to a MAUI Color, with the converter parameter choosing which true/false
 * colour pair is used.
 */
using System.Globalization;

namespace RenraVel.Converters;

public class BoolToColorConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Anything that is not a bool, including null, counts as false, so an unset binding gets
        // the false colour.
        bool isTrue = value is bool b && b;

        if (parameter is string param)
        {
            switch (param)
            {
                case "Course":
                    return isTrue ? Colors.Orange : Colors.SkyBlue;
                case "Course-Outside":
                    return isTrue ? Colors.Orange : Colors.Transparent;
                case "Like":
                    return isTrue ? Colors.Red : Colors.Gray;
            }
        }

        // An unknown or non-string parameter falls through to this default pair: "Like" with true
        // gives Red, but "Other" with true gives DeepSkyBlue.
        return isTrue ? Colors.DeepSkyBlue : Colors.Transparent;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotImplementedException();
}
