/*
 * Inverts a nullable bool for a binding, and does so the same way in both directions.
 */
using System.Globalization;
using System.Windows.Data;

namespace RenraNix.Converters;

public class BoolInversionConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // true gives false and false gives true, null stays null, and any value that is neither
        // null nor a bool makes the cast throw.
        return (bool?)value is { } nulledVal ? !nulledVal : null;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return (bool?)value is { } nulledVal ? !nulledVal : null;
    }
}
