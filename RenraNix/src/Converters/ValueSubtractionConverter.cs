/*
 * Subtracts a number given in the converter parameter from a bound double and clamps the result,
 * so it only works one way.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace RenraNix.Converters;

public class ValueSubtractionConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Non-double input, including int and null, gives 0.0.
        if (value is not double numericValue)
            return (double)0;

        if (parameter is not string paramStr || string.IsNullOrWhiteSpace(paramStr))
            return numericValue;

        string[] parts = paramStr.Split(',');
        double valueToSubtract = numericValue;
        // For value 100 and parameter "20,0,50": 100 minus 20 is 80, clamped to 50; an unparsable
        // first part skips the subtraction but still clamps.
        if (double.TryParse(parts[0], out double subtract))
        {
            valueToSubtract = numericValue - subtract;
        }

        // Apply minimum
        double minBounds = double.MinValue;
        if (parts.Length > 1 && double.TryParse(parts[1], out double min))
        {
            minBounds = min;
        }

        // Apply maximum
        double maxBounds = double.MaxValue;
        if (parts.Length > 2 && double.TryParse(parts[2], out double max))
        {
            maxBounds = max;
        }

        // Math.Clamp throws ArgumentException when the minimum is greater than the maximum.
        return Math.Clamp(valueToSubtract, minBounds, maxBounds);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
