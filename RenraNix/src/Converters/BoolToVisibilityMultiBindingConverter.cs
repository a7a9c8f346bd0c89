/*
 * Combines several bound values into one Visibility, using a rule chosen by the string converter
 * parameter.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace RenraNix.Converters;

public class BoolToVisibilityMultiBindingConverter : IMultiValueConverter
{
    #region Public

    /// <inheritdoc />
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        // Entries that are not bools, such as null or unset values, count as neither true nor
        // false, so one unset value collapses the element under ShowIfAllTrue. A missing or
        // unknown parameter shows the element only when every value is false. An empty array
        // passes every All test.
        return (parameter as string) switch
        {
            "ShowIfAllTrue" => values.All(x => x is bool b && b) ? Visibility.Visible : Visibility.Collapsed,
            "CollapseIfAllTrue" => values.All(x => x is bool b && b) ? Visibility.Collapsed : Visibility.Visible,
            "CollapseIfAllFalse" => values.All(x => x is bool b && !b) ? Visibility.Collapsed : Visibility.Visible,
            "ShowIfAnyTrue" => values.Any(x => x is bool b && b) ? Visibility.Visible : Visibility.Collapsed,
            _ => values.All(x => x is bool b && !b) ? Visibility.Visible : Visibility.Collapsed,
        };
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }

    #endregion Public
}
