/*
 * Holds one amount of time normalised into whole Hours, Minutes and Seconds. A unit is built
 * either from a decimal string tagged h, m or s, or from three integers. CumulateTimeUnits sums
 * several units and normalises again. DurationParser builds one unit per component of its input
 * and rejects the input when any unit's IsValid is false.
 */
using Garlelio.Shared.Helpers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Garlelio.Shared.DateTimeParser.Base
{
    public class TimeUnit
    {
        public const string HOURS = "h";
        public const string MINUTES = "m";
        public const string SECONDS = "s";

        public string Fixed { get; private set; }
        public string Fraction { get; private set; }
        public bool IsRounded => string.IsNullOrEmpty(Fraction);

        public bool IsValid { get; private set; }

        public int Hours { get; private set; }
        public int Minutes { get; private set; }
        public int Seconds { get; private set; }

        public TimeUnit(string fromString, string hms)
        {
            SetupTimeUnit(fromString, hms);
        }

        /// <summary>
        /// Going through TimeSpan carries overflow upward: (0, 90, 75) becomes 1 h 31 min 15 s.
        /// Hours comes from TotalHours, so 26 h stays 26 rather than becoming 1 day 2 h.
        /// </summary>
        public TimeUnit(int hours, int minutes, int seconds)
        {
            TimeSpan total = new TimeSpan(hours, minutes, seconds);

            Hours = (int)total.TotalHours;
            Minutes = total.Minutes;
            Seconds = total.Seconds;

            IsValid = true;
        }

        private void SetupTimeUnit(string fromString, string hms)
        {
            if ((hms != HOURS && hms != MINUTES && hms != SECONDS) ||
                !NumberFormatUtil.IsValidDecimalNumber(fromString))
            {
                IsValid = false;
                return;
            }

            NumberFormatUtil.ExtractFractionAndFixedParts(fromString, '.', out string fixedPart, out string fractionPart);

            Fixed = fixedPart;
            Fraction = fractionPart;

            // An empty whole part is rejected. Seconds may not carry a fraction, since the result
            // has no field below whole seconds.
            if (string.IsNullOrEmpty(Fixed) || (hms == SECONDS && !IsRounded))
            {
                IsValid = false;
                return;
            }

            TimeSpan duration = TimeSpan.Zero;

            int intFixed = int.Parse(Fixed);

            // A fraction made only of zeros is treated as an integer. Otherwise the whole and
            // fractional parts are rejoined with the invariant separator, so Fixed 1 and Fraction
            // 5 give 1.5.
            double number = string.IsNullOrEmpty(fractionPart) || fractionPart.All(x => x == '0') ?
                intFixed :
                double.Parse(intFixed + CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator + Fraction, CultureInfo.InvariantCulture);

            switch (hms)
            {
                case "h":
                    duration = TimeSpan.FromHours(number);
                    break;
                case "m":
                    duration = TimeSpan.FromMinutes(number);
                    break;
                case "s":
                    duration = TimeSpan.FromSeconds(number);
                    break;
            }

            // Continuing the example, 1.5 h becomes 1 h 30 min, and 1.5 min becomes 0 h 1 min 30
            // s.
            Hours = (int)duration.TotalHours;
            Minutes = duration.Minutes;
            Seconds = duration.Seconds;

            IsValid = true;
        }

        public static TimeUnit CumulateTimeUnits(IList<TimeUnit> units)
        {
            // Null or empty input yields a zero-hour unit rather than null.
            if (units is null || units.Count == 0)
            {
                return new TimeUnit("0", HOURS);
            }

            int seconds = 0, minutes = 0, hours = 0;

            for (int i = 0; i < units.Count; i++)
            {
                seconds += units[i].Seconds;
                minutes += units[i].Minutes;
                hours += units[i].Hours;
            }

            // Components are summed separately and then normalised by the int constructor. For
            // example, 1 h 45 min plus 30 min sums to 1 h 75 min and becomes 2 h 15 min.
            return new TimeUnit(hours, minutes, seconds);
        }
    }
}
