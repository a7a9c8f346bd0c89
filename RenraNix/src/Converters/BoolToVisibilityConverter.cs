/*
 * Maps a bool to Visible or Collapsed, and maps a Visibility back to a bool.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace RenraNix.Converters;

public class BoolToVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Anything that is not a bool, null included, collapses the element.
        return value switch
        {
            bool boolValue => boolValue ? Visibility.Visible : Visibility.Collapsed,
            _ => Visibility.Collapsed
        };
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Hidden converts back to false, the same as Collapsed.
        return (Visibility)value == Visibility.Visible;
    }
}
