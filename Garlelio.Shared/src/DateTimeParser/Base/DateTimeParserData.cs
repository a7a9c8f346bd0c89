/*
 * Digests one raw time string into flags and derived strings that the parsers and their Validate
 * steps read. Everything is computed once in SetupOriginalDateTime. When DateTimeUtil rejects the
 * string, IsValid stays false and the other properties keep their defaults, so OriginalDateTime is
 * null.
 */
using Garlelio.Shared.Helpers;
using System;
using System.Linq;

namespace Garlelio.Shared.DateTimeParser.Base
{
    public class DateTimeParserData
    {
        public bool ContainsHours { get; private set; }
        public bool ContainsMinutes { get; private set; }
        public bool ContainsSeconds { get; private set; }
        public string AmPm { get; private set; }
        public bool ContainsAmPm => !string.IsNullOrWhiteSpace(AmPm);
        public string OriginalDateTime { get; private set; }
        public string RawDateTime { get; private set; }
        public string RawDateTimeIncludingSeparators { get; private set; }
        public bool IsValid { get; private set; }
        public bool ContainsDecimal { get; private set; }
        public bool ContainsTwoDots { get; private set; }
        public char DecimalSeparator { get; private set; }

        public DateTimeParserData(string originalDateTime)
        {
            SetupOriginalDateTime(originalDateTime);
        }

        public void SetupOriginalDateTime(string dateTimeAsString)
        {
            if (!DateTimeUtil.IsValidDateTimeString(dateTimeAsString))
            {
                IsValid = false;
                return;
            }

            // The text is lowercased so later case-sensitive splits on 'h', 'm' and 's' also match
            // upper-case input such as "1H30M".
            OriginalDateTime = dateTimeAsString.ToLower();
            AmPm = DateTimeUtil.GetAmPm(dateTimeAsString);
            ContainsHours = dateTimeAsString.Contains('h', StringComparison.InvariantCultureIgnoreCase);
            // A bare 'm' counts only when there is no am/pm marker, because "am" and "pm" contain
            // an m. "min" counts either way.
            ContainsMinutes = dateTimeAsString.Contains("min", StringComparison.InvariantCultureIgnoreCase) || (!ContainsAmPm && dateTimeAsString.Contains('m', StringComparison.InvariantCultureIgnoreCase));
            ContainsSeconds = dateTimeAsString.Contains('s', StringComparison.InvariantCultureIgnoreCase) || dateTimeAsString.Contains("sec", StringComparison.InvariantCultureIgnoreCase);
            RawDateTime = DateTimeUtil.GetRawDateTimeString(dateTimeAsString);
            RawDateTimeIncludingSeparators = DateTimeUtil.GetRawStringIncludingSeparators(dateTimeAsString);

            bool containsDot = dateTimeAsString.Contains('.');
            bool containsComma = dateTimeAsString.Contains(',');

            // Despite the name, this flag is set by a colon, not by periods.
            ContainsTwoDots = dateTimeAsString.Contains(':');
            ContainsDecimal = containsComma || containsDot;
            // When both a comma and a period occur, the comma is taken as the separator.
            DecimalSeparator = containsComma ? ',' : '.';

            IsValid = true;
        }
    }
}
