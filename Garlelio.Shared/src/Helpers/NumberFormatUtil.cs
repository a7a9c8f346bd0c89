using System.Globalization;
using System.Text;

namespace Garlelio.Shared.Helpers;

public static class NumberFormatUtil
{
    public const char COMMA_SEPARATOR = ',';        // , used in date spans 
    public const char PERIOD_SEPARATOR = '.';       // used in decimal numbers
    public const char QUOTATION_MARK_SEPARATOR = '\'';
    public const char SPACE_SEPARATOR = ' ';        // used in date spans

    public const int NUMBERS_IN_GROUP = 3;

    /// <summary>
    /// Format names give the grouping separator, then the decimal one: COMMA_PERIOD is 1,234.5,
    /// PERIOD_COMMA 1.234,5, QUOTATION_MARK_PERIOD 1'234.5, SPACE_COMMA 1 234,5.
    /// </summary>
    public const string COMMA_PERIOD_FORMAT = "COMMA_PERIOD";
    public const string PERIOD_COMMA_FORMAT = "PERIOD_COMMA";
    public const string QUOTATION_MARK_PERIOD_FORMAT = "QUOTATION_MARK_PERIOD";
    public const string SPACE_COMMA_FORMAT = "SPACE_COMMA";

    /// <summary>
    /// Checks whether number is valid. Note that the decimal separator can be either ',' or '.' (AppCulture.CurrentCulture.NumberFormat.NumberDecimalSeparator is not always applied)
    /// </summary>
    /// <param name="numberAsString"></param>
    /// <returns></returns>
    public static bool IsValidDecimalNumber(string numberAsString)
    {
        // With OnlyDecimalSeparatorAllowed off the format is never consulted: any input with at
        // most two distinct separator characters passes, so "1,234.5" and "1.234,5" both pass.
        var rules = new NumberValidationRules(true, false, false);
        return ValidateNumber(numberAsString, PERIOD_COMMA_FORMAT, rules);
    }

    /// <summary>
    /// Parses a valid decimal number as a string to a double using the specified number format. If the input is not valid, then null is returned.
    /// </summary>
    /// <param name="numberAsString"></param>
    /// <returns></returns>
    public static double? ToDouble(string numberAsString, string numberFormat = PERIOD_COMMA_FORMAT)
    {
        if (!IsValidDecimalNumber(numberAsString))
        {
            return null;
        }

        var decimalSeparator = GetDecimalSeparator(numberFormat);
        ExtractFractionAndFixedParts(numberAsString, decimalSeparator, out string fixedPart, out string? fractionPart);
        if (string.IsNullOrWhiteSpace(fractionPart))
        {
            // Validation leaves a minus only at the start, so fixedPart holds just digits with an
            // optional leading minus.
            return double.Parse(fixedPart);
        }

        // Rebuilt with the invariant '.', so the parse does not depend on the current culture;
        // e.g. "1.234,5" with PERIOD_COMMA gives fixed "1234", fraction "5" and 1234.5.
        return double.Parse(fixedPart + CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator + fractionPart, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Formats the number using application's current culture instance and the specified number format. The number can have no decimal places.<br/>
    /// If the input number is not valid, then an empty string is returned.
    /// </summary>
    /// <param name="numberAsString"></param>
    /// <param name="formatType"></param>
    /// <returns></returns>
    public static string FormatNumber(this string numberAsString, string formatType, int? numberOfDecimalPlaces = null)
    {
        if (!IsValidDecimalNumber(numberAsString) || (formatType != COMMA_PERIOD_FORMAT && formatType != PERIOD_COMMA_FORMAT && formatType != QUOTATION_MARK_PERIOD_FORMAT && formatType != SPACE_COMMA_FORMAT))
        {
            return string.Empty;
        }

        StringBuilder sb = new();
        var groupingSeparator = GetNumberGroupingSeparator(formatType);
        var decimalSeparator = GetDecimalSeparator(formatType);

        //Methods returns fixed part with numbers and a decimal part as separate strings. Note that the fraction part CAN contain grouping separators
        ExtractFractionAndFixedParts(numberAsString, decimalSeparator, out string fixedPart, out string? fractionPart);
        if (RoundingCarries(fractionPart, numberOfDecimalPlaces))
        {
            fixedPart = IncrementDigits(fixedPart);
        }

        // A separator follows a digit whenever the digits left after it are a positive multiple of
        // 3: "1234567" becomes "1,234,567", "-123456" becomes "-123,456".
        for (int i = 0; i < fixedPart?.Length; i++)
        {
            sb.Append(fixedPart[i]);

            //We check if we should append a grouping separator (NOTE: no grouping separators should be applied if number is in format -xxx where x is a digit)
            if (fixedPart[i] != '-' && i != fixedPart.Length - 1 && (fixedPart.Length - (i + 1)) % NUMBERS_IN_GROUP == 0)
            {
                sb.Append(groupingSeparator);
            }
        }

        // A missing fraction is padded when places are given: "12" with 2 places gives "12.00" in
        // COMMA_PERIOD.
        var roundedFractionPart = RoundFractionTo(fractionPart, numberOfDecimalPlaces);
        if (!string.IsNullOrWhiteSpace(roundedFractionPart))
        {
            sb.Append(decimalSeparator);
            sb.Append(roundedFractionPart);
        }

        return sb.ToString();
    }

    /// <summary>
    /// Tries to find the index of the decimal separator based on specified number and supported number formats. Returns -1 when a decimal separator is not found.
    /// </summary>
    /// <param name="numberAsString"></param>
    /// <returns></returns>
    public static int GetIndexOfDecimalSeparator(string numberAsString, char decimalSeparator)
    {
        //We start from the end of the number and check if we can find a match for certain format
        for (int i = numberAsString.Length - 1; i >= 0; i--)
        {
            // Only the rightmost '.' or ',' is examined, since every branch below returns; quote
            // and space are never taken as decimal separators.
            if (numberAsString[i] == PERIOD_SEPARATOR || numberAsString[i] == COMMA_SEPARATOR)
            {
                if (numberAsString[i] == decimalSeparator)
                {
                    return i;
                }

                //we check if there are more separators - format 111,111,111 (second sepator is a grouping separator, not a decimal)
                bool foundSeparator = false;
                // A different separator anywhere to the left makes this one the decimal point even
                // when it is not the format's, e.g. "1.234,5" with '.' returns 5.
                for (int j = i - 1; j >= 0; j--)
                {
                    var isSeparator = IsSeparator(numberAsString[j]);
                    if (isSeparator)
                    {
                        foundSeparator = true;
                    }

                    if (isSeparator && numberAsString[i] != numberAsString[j])
                    {
                        return i;
                    }
                }

                if (foundSeparator) //if we entered the loop, and there are other decimal separators then this can't be a decimal separator e.g.  111.111.111.111, or 111,111.111,111,
                {
                    return -1;
                }

                //for the following check we assume that there are only decimal and grouping separators in the number
                if (numberAsString.Length - i - 1 != 3)  //if separator was a comma (or a period) and it is not followed by three numbers, then it is a decimal separator
                {
                    return i;
                }

                //if separator was a comma (or a period), and it is followed by three numbers, then if the index of decimal separator IS at least 4, then this is a decimal separator also (thousands are being separated)
                //for value 1,000 we assume that this is a decimal separator (e.g. one and zero thousandths).
                if (numberAsString.Length - i - 1 == 3 && i - (numberAsString[0] == '-' ? 1 : 0) > NUMBERS_IN_GROUP)
                {
                    return i;
                }

                return -1;
            }
        }

        return -1;
    }

    /// <summary>
    /// Formats all numbers separated by the specified date separator in the specified date span according to the logic employed in FormatNumber method. Users typically use decimal values for hours in the date span.  
    /// </summary>
    /// <param name="dateSpan"></param>
    /// <param name="dateSeparator"></param>
    /// <returns></returns>
    public static string FormatDateSpan(string dateSpan, string formatType, char dateSeparator = ':')
    {
        if (string.IsNullOrWhiteSpace(dateSpan) || (formatType != COMMA_PERIOD_FORMAT && formatType != PERIOD_COMMA_FORMAT && formatType != QUOTATION_MARK_PERIOD_FORMAT && formatType != SPACE_COMMA_FORMAT))
        {
            return string.Empty;
        }

        // Empty pieces are dropped, so doubled, leading or trailing separators vanish: "8::30"
        // becomes "8:30"; a piece that is not a valid number becomes empty but keeps its
        // separator.
        var numbersInDateSpan = dateSpan.Split(dateSeparator).Where(x => !string.IsNullOrWhiteSpace(x)).ToList();
        StringBuilder sb = new();
        for (int i = 0; i < numbersInDateSpan.Count; i++)
        {
            sb.Append(FormatNumber(numbersInDateSpan[i], formatType));

            //We then append the separator
            if (i != numbersInDateSpan.Count - 1)
            {
                sb.Append(dateSeparator);
            }
        }

        return sb.ToString();
    }

    /// <summary>
    /// Splits number to its decimal and fixed part.
    /// </summary>
    /// <param name="numberAsString"></param>
    /// <param name="decimalSeparator"></param>
    /// <param name="fixedPart"></param>
    /// <param name="fractionPart"></param>
    public static void ExtractFractionAndFixedParts(string numberAsString, char decimalSeparator, out string fixedPart, out string? fractionPart)
    {
        fractionPart = null;
        var decimalSeparatorIndex = NumberFormatUtil.GetIndexOfDecimalSeparator(numberAsString, decimalSeparator);
        if (decimalSeparatorIndex >= 0)
        {
            //we restore the input number
            fractionPart = numberAsString.Substring(decimalSeparatorIndex + 1);
            fixedPart = RemoveCharacters(numberAsString.Substring(0, decimalSeparatorIndex), COMMA_SEPARATOR, PERIOD_SEPARATOR, QUOTATION_MARK_SEPARATOR, SPACE_SEPARATOR);
        }
        else
        {
            // No decimal point found, so every separator is grouping: "1,234,567" becomes
            // "1234567".
            fixedPart = RemoveCharacters(numberAsString, COMMA_SEPARATOR, PERIOD_SEPARATOR, QUOTATION_MARK_SEPARATOR, SPACE_SEPARATOR);
        }
    }

    /// <summary>
    /// Rounds decimal part string to the specified number of decimal places, or just returns it when not specified.
    /// </summary>
    /// <param name="fractionPart"></param>
    /// <param name="numberOfDecimalPlaces"></param>
    public static string? RoundFractionTo(string? fractionPart, int? numberOfDecimalPlaces)
    {
        //if fraction part is not specified then we just return 0+ as much as necessary for the specified decimal places
        if (string.IsNullOrWhiteSpace(fractionPart) && numberOfDecimalPlaces is not null && numberOfDecimalPlaces > 0)
        {
            StringBuilder sb = new();
            for (var i = 0; i < numberOfDecimalPlaces; i++)
            {
                sb.Append('0');
            }

            return sb.ToString();
        }

        //only a fraction made of digits is rounded; anything else gives null
        if (string.IsNullOrEmpty(fractionPart) || !fractionPart.All(c => c >= '0' && c <= '9'))
        {
            return null;
        }

        //we return original fraction part when no decimal places are specified or just the entire length of number is in the fraction part
        if (numberOfDecimalPlaces is null || numberOfDecimalPlaces <= 0 || (fractionPart?.Length == numberOfDecimalPlaces))
        {
            return fractionPart;
        }

        // Prefixing "1." lets decimal round the digits while keeping leading zeros: "0123" to 2
        // places is 1.0123, formatted "1.01", giving "01".
        var rounded = decimal.Parse(1 + CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator + fractionPart, CultureInfo.InvariantCulture);   //example "1.55"
        // The split uses AppCulture's decimal separator because that culture also formatted the
        // value.
        return rounded.ToString($"f{numberOfDecimalPlaces}", AppCulture.CurrentCulture).Split(AppCulture.CurrentCulture.NumberFormat.NumberDecimalSeparator)[1];
    }

    /// <summary>
    /// Unlike <see cref="AppCulture.CurrentCulture.NumberFormat.NumberGroupSeparator"/> this returns the separator based on the passed format. 
    /// For invalid format this returns '\0'
    /// </summary>
    /// <param name="numberFormat"></param>
    /// <returns></returns>
    public static char GetNumberGroupingSeparator(string numberFormat)
    {
        return numberFormat switch
        {
            COMMA_PERIOD_FORMAT => COMMA_SEPARATOR,
            PERIOD_COMMA_FORMAT => PERIOD_SEPARATOR,
            QUOTATION_MARK_PERIOD_FORMAT => QUOTATION_MARK_SEPARATOR,
            SPACE_COMMA_FORMAT => SPACE_SEPARATOR,
            _ => '\0'
        };
    }

    /// <summary>
    /// Unlike <see cref="AppCulture.CurrentCulture.NumberFormat.NumberDecimalSeparator"/> this returns separator based on the passed format. 
    /// For invalid format this returns '\0'
    /// </summary>
    /// <param name="numberFormat"></param>
    /// <returns></returns>
    public static char GetDecimalSeparator(string numberFormat)
    {
        return numberFormat switch
        {
            COMMA_PERIOD_FORMAT => PERIOD_SEPARATOR,
            PERIOD_COMMA_FORMAT => COMMA_SEPARATOR,
            QUOTATION_MARK_PERIOD_FORMAT => PERIOD_SEPARATOR,
            SPACE_COMMA_FORMAT => COMMA_SEPARATOR,
            _ => '\0'
        };
    }

    /// <summary>
    /// Validates number against rules and number format.
    /// </summary>
    /// <param name="numberAsString"></param>
    /// <returns></returns>
    public static bool ValidateNumber(string numberAsString, string numberFormat, NumberValidationRules rules)
    {
        if (string.IsNullOrWhiteSpace(numberAsString)) { return false; }
        // A single non-digit such as "-" or "," is rejected outright.
        if (numberAsString.Length == 1 && !char.IsDigit(numberAsString[0])) { return false; }
        Dictionary<char, int> separators = new();
        for (int i = 0; i < numberAsString.Length; i++)
        {
            if (numberAsString[i] == '-')
            {
                if (!rules.AllowNegativeNumbers)
                {
                    return false;
                }
                if (numberAsString.Length == 1)
                {
                    return false;
                }
                // A leading minus must be followed by a digit; a minus anywhere else falls through
                // to the check below and fails.
                if (i == 0)
                {
                    if (!char.IsDigit(numberAsString[i + 1]))
                    {
                        return false;
                    }

                    continue;
                }
            }

            if (!char.IsDigit(numberAsString[i]) && !IsSeparator(numberAsString[i]))
            {
                return false;
            }

            if (IsSeparator(numberAsString[i]))
            {
                // Every separator must be followed by a digit, so "1,,2" and "1, 234" fail; a
                // leading separator such as ",5" passes.
                if (i == numberAsString.Length - 1)
                {
                    if (!rules.AllowSeparatorAtEnd)
                    {
                        return false;
                    }
                }
                else if (!char.IsDigit(numberAsString[i + 1]))
                {
                    return false;
                }

                if (!separators.ContainsKey(numberAsString[i]))
                {
                    separators.Add(numberAsString[i], 1);
                }
                else
                {
                    separators[numberAsString[i]]++;
                }
            }
        }

        // Counts distinct separator characters, not occurrences: "1,234,567" has one.
        int numberOfSeparators = separators.Keys.Count;
        //checks if only decimal separator is allowed
        if (rules.OnlyDecimalSeparatorAllowed)
        {
            if (numberOfSeparators > 1)
            {
                return false;
            }

            // With this rule PERIOD_COMMA accepts "12,5" but rejects "12.5" and "1,234,5".
            return numberOfSeparators == 0 || (GetDecimalSeparator(numberFormat) == separators.Keys.ElementAt(0) && separators[GetDecimalSeparator(numberFormat)] == 1);   //two of the same decimal separators are not allowed, i.e. 111,111,111,111 is not a valid number
        }

        // At most two kinds, e.g. "1.234,5" passes and "1'234.567,8" fails.
        return numberOfSeparators <= 2;
    }

    /// <summary>
    /// Replaces invalid decimal separator for the specified number format with a validly decimal separator. Returns the original string when it is empty.
    /// </summary>
    /// <param name="numberAsString"></param>
    /// <param name="numberFormat"></param>
    /// <returns></returns>
    public static string SetValidDecimalSeparator(string numberAsString, string numberFormat)
    {
        if (string.IsNullOrWhiteSpace(numberAsString)) { return numberAsString; }

        // Every '.' and ',' is replaced, grouping ones too: "1,234.5" with COMMA_PERIOD becomes
        // "1.234.5".
        return numberAsString.Replace(COMMA_SEPARATOR, GetDecimalSeparator(numberFormat)).Replace(PERIOD_SEPARATOR, GetDecimalSeparator(numberFormat));
    }

    private static bool RoundingCarries(string? fractionPart, int? numberOfDecimalPlaces)
    {
        if (string.IsNullOrEmpty(fractionPart) || numberOfDecimalPlaces is null || numberOfDecimalPlaces <= 0 || fractionPart.Length <= numberOfDecimalPlaces || !fractionPart.All(c => c >= '0' && c <= '9'))
        {
            return false;
        }

        var rounded = decimal.Parse(1 + CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator + fractionPart, CultureInfo.InvariantCulture);
        return rounded.ToString($"f{numberOfDecimalPlaces}", CultureInfo.InvariantCulture)[0] == '2';
    }

    private static string IncrementDigits(string digits)
    {
        var chars = digits.ToCharArray();
        for (int i = chars.Length - 1; i >= 0 && chars[i] != '-'; i--)
        {
            if (chars[i] != '9')
            {
                chars[i]++;
                return new string(chars);
            }

            chars[i] = '0';
        }

        var start = digits.StartsWith('-') ? 1 : 0;
        return digits.Substring(0, start) + "1" + new string(chars, start, chars.Length - start);
    }

    private static bool IsSeparator(char separator) //either a grouping separator or decimal separator
    {
        return separator is COMMA_SEPARATOR or PERIOD_SEPARATOR or QUOTATION_MARK_SEPARATOR or SPACE_SEPARATOR;
    }

    private static string RemoveCharacters(string input, params char[] chars)
    {
        if (string.IsNullOrEmpty(input)) { return string.Empty; }

        StringBuilder sb = new();
        for (int i = 0; i < input.Length; i++)
        {
            if (!chars.Contains(input[i]))
            {
                sb.Append(input[i]);
            }
        }

        return sb.ToString();
    }
}

public class NumberValidationRules
{
    public NumberValidationRules(bool allowNegativeNumbers, bool allowSeparatorAtEnd, bool onlyDecimalSeparatorAllowed)
    {
        AllowNegativeNumbers = allowNegativeNumbers;
        AllowSeparatorAtEnd = allowSeparatorAtEnd;
        OnlyDecimalSeparatorAllowed = onlyDecimalSeparatorAllowed;
    }

    public bool AllowNegativeNumbers { get; }

    public bool AllowSeparatorAtEnd { get; }

    public bool OnlyDecimalSeparatorAllowed { get; }
}
