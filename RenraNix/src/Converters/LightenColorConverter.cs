/*
 * Scales the RGB channels of a solid brush by a factor, which lightens it above 1 and darkens it
 * below 1. Alpha is kept, and values that are not brushes pass through unchanged.
 */
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace RenraNix.Converters;

public class LightenColorConverter : IValueConverter
{
    #region Public

    /// <inheritdoc />
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // The parameter is turned into text and parsed with the current culture. A missing or
        // unparsable parameter gives a factor of 1.2.
        var succeed = double.TryParse($"{parameter}", out var lighten);
        var lightenVal = succeed ? lighten : 1.2d;
        if (value is SolidColorBrush brush)
        {
            var color = brush.Color;
            // Example at 1.2: an R of 200 becomes 240, an R of 230 gives 276 and is clamped to
            // 255, and an R of 101 gives 121.2, which the cast truncates to 121.
            var r = (byte)Math.Clamp(color.R * lightenVal, 0, 255);
            var g = (byte)Math.Clamp(color.G * lightenVal, 0, 255);
            var b = (byte)Math.Clamp(color.B * lightenVal, 0, 255);
            return new SolidColorBrush(Color.FromArgb(color.A, r, g, b));
        }

        return value;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }

    #endregion Public
}
