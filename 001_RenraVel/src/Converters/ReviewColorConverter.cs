using System.Globalization;

namespace RenraVel.Converters;

/// <summary>
/// Text colour of a book's "to review" count in LearningBookPopup: orange while cards are due,
/// white (the popup's label colour) when none are.
/// </summary>
public class ReviewColorConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => value is int count && count > 0 ? Colors.Orange : Colors.White;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotImplementedException();
}
