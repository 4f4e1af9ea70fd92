/*
 * Picks a button background resource by comparing the bound item's text with the SelectedItem of
 * the SegmentedButtonGroup passed as the converter parameter.
 */
using System.Globalization;
using RenraVel.Views;

namespace RenraVel.Converters;

public class SelectedToColorConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Without a group parameter, every item gets the unselected colour. With a group, a null
        // SelectedItem matches a null item, since both compare as null.
        if (parameter is SegmentedButtonGroup group)
        {
            var selected = group.SelectedItem?.ToString();
            var item = value?.ToString();


            if (selected == item)
            {
                // Both resource keys are read from the running application, so they must be
                // defined in its resources.
                return Application.Current!.Resources["AccentBGColor"];   // 선택된 색상
            }
        }
        return Application.Current!.Resources["ButtonBackgroundColor"]; // 선택되지 않은 색상
    }
    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => null;
}
