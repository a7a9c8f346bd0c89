/*
 * Shows an element only when its bound value has non-blank text.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace RenraNix.Converters;

public class GroupNameToVisibilityConverter : IValueConverter
{
    #region Public

    /// <inheritdoc />
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value == null ? Visibility.Collapsed : string.IsNullOrWhiteSpace(value.ToString()) ? Visibility.Collapsed : Visibility.Visible;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Visible converts back to the parameter's text, or to null when there is no parameter.
        // Any other state gives three spaces, which Convert maps back to Collapsed.
        return (Visibility)value == Visibility.Visible ? parameter == null ? null : parameter.ToString() : "   ";
    }

    #endregion Public
}
