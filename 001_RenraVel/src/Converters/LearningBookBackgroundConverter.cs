using System.Globalization;

namespace RenraVel.Converters;

/// <summary>
/// Background of a book card in LearningBookPopup, from three bindings: the card's book uid, the
/// app's current learning book uid and the popup's selected book uid. The current book gets the
/// accent colour, another selected book a grey, every other book none.
/// </summary>
public class LearningBookBackgroundConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        var bookUid = values.Length > 0 ? values[0] as string : null;
        var currentUid = values.Length > 1 ? values[1] as string : null;
        var selectedUid = values.Length > 2 ? values[2] as string : null;

        if (string.IsNullOrEmpty(bookUid))
            return Colors.Transparent;
        if (bookUid == currentUid)
            return Color.FromRgba("#2D88C6");
        if (bookUid == selectedUid)
            return Color.FromRgba("#495057");
        return Colors.Transparent;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        => throw new NotImplementedException();
}
