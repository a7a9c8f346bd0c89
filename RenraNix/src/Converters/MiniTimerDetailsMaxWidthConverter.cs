/*
 * Limits one element's width using a root max width and the measured width of a description text,
 * so that the two fit side by side.
 */
using RenraNix.Extensions;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace RenraNix.Converters;

public class MiniTimerDetailsMaxWidthConverter : IMultiValueConverter
{
    /// <summary>
    /// This TextBlock is reused on every call to measure text at font size 14.
    /// </summary>
    private readonly TextBlock _descriptionTextBlockCopy = new()
    {
        FontSize = 14
    };

    #region Public

    /// <inheritdoc />
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        // Expects exactly three values: the root max width, a description, and a fallback text
        // used when the description is empty.
        if (values != null
            && values.Length == 3
            && values[0] is double rootMaxWidth
            && rootMaxWidth > 10)
        {
            // Example: a root width of 420 gives (420 - 20) / 2 = 200. A description 150 wide then
            // gives 420 - 50 - 150 = 220, while one 300 wide keeps the limit at 200.
            var maxWidth = (rootMaxWidth - 20) / 2;
            var content = string.IsNullOrEmpty(values[1]?.ToString())
                ? values[2].ToString()
                : values[1].ToString();
            var desriptionMaxwidth = _descriptionTextBlockCopy.MeasureString(content).Width;
            if (desriptionMaxwidth < maxWidth)
            {
                return rootMaxWidth - 50 - desriptionMaxwidth;
            }

            return maxWidth;
        }

        // Input of the wrong shape, or a root width of 10 or less, returns double.MaxValue, which
        // leaves the width unbounded.
        return double.MaxValue;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }

    #endregion Public
}
