/*
 * Parses duration text in two stages that share the _totalTimeUnit field. Validate, which the base
 * class runs first, splits input that has unit letters (h, m or min, s), colons or a decimal point
 * into TimeUnits and stores their sum; plain digit strings leave the field null. TryParse then
 * reads RawDateTime by its length, taking the stored sum when there is one and otherwise slicing
 * the digits into hours, minutes and seconds. The result is round-tripped through DateTimeUtil to
 * produce the strings, so Validate and TryParse of one parse must run back to back on the
 * instance.
 */
using Garlelio.Shared.DateTimeParser.Base;
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garlelio.Shared.DateTimeParser
{
    public class DurationParser : DateTimeParserBase
    {
        /// <summary>
        /// Holds the sum of the units Validate found, or null when it found none. It is reset at
        /// the start of every Validate.
        /// </summary>
        private TimeUnit _totalTimeUnit;

        protected override bool TryParse(DateTimeParserData data, DurationFormat durationFormat, out string hours, out string minutes, out string seconds)
        {
            hours = "00";
            minutes = "00";
            seconds = "00";

            string rawDateTime;
            TimeUnit time;
            TimeSpan duration;

            if (data is null)
            {
                return false;
            }

            rawDateTime = data.RawDateTime;
            // The length of RawDateTime picks the layout. Lengths outside 1 to 7, and a null
            // RawDateTime, fail.
            switch (rawDateTime?.Length)
            {
                // A single digit is placed by its unit letter, hours before minutes before
                // seconds, so "5m" gives 5 minutes. Without a letter, the duration format decides.
                // This case reads the digit directly and does not consult _totalTimeUnit.
                case 1:
                    {
                        if (!int.TryParse(rawDateTime, out int oneDigit))
                        {
                            return false;
                        }

                        if (data.ContainsHours)
                        {
                            time = new TimeUnit(oneDigit, 0, 0);
                        }
                        else if (data.ContainsMinutes)
                        {
                            time = new TimeUnit(0, oneDigit, 0);
                        }
                        else if (data.ContainsSeconds)
                        {
                            time = new TimeUnit(0, 0, oneDigit);
                        }
                        else
                        {
                            time = durationFormat.IsDecimal()
                                ? new TimeUnit(oneDigit, 0, 0) // decimal, use as hours
                                : new TimeUnit(0, oneDigit, 0); // classic, use as minutes
                        }
                    }
                    break;
                case 2:
                    {
                        // The sum from Validate takes priority whenever there is one, so the digit
                        // slicing below applies only to bare digits. The same holds for every
                        // longer case.
                        if (_totalTimeUnit is not null)
                        {
                            time = _totalTimeUnit;
                        }
                        else
                        {
                            // Two bare digits are hours in the decimal format and minutes
                            // otherwise, so "45" gives 45 minutes in the classic format.
                            if (durationFormat.IsDecimal())
                            {
                                if (!int.TryParse(rawDateTime, out int nHours))
                                {
                                    return false;
                                }

                                time = new TimeUnit(nHours, 0, 0);
                            }
                            else
                            {
                                if (!int.TryParse(rawDateTime, out int mins))
                                {
                                    return false;
                                }

                                time = new TimeUnit(0, mins, 0);
                            }
                        }
                    }
                    break;
                case 3:
                    {
                        if (_totalTimeUnit is not null)
                        {
                            time = _totalTimeUnit;
                        }
                        else
                        {
                            // Three digits read as H MM, so "130" gives 1 h 30 min. "190" gives 1
                            // h 90 min, which TimeUnit normalises to 2 h 30 min.
                            if (!int.TryParse(rawDateTime[0].ToString(), out int nHours) || nHours < 0)
                            {
                                return false;
                            }
                            if (!int.TryParse($"{rawDateTime[1]}{rawDateTime[2]}", out int nMins) || nMins < 0)
                            {
                                return false;
                            }

                            time = new TimeUnit(nHours, nMins, 0);
                        }
                    }
                    break;
                case 4:
                    {
                        if (_totalTimeUnit is not null)
                        {
                            time = _totalTimeUnit;
                        }
                        else
                        {
                            // Four digits read as HH MM, so "0245" gives 2 h 45 min.
                            if (!int.TryParse($"{rawDateTime[0]}{rawDateTime[1]}", out int nHours) || nHours < 0)
                            {
                                return false;
                            }
                            if (!int.TryParse($"{rawDateTime[2]}{rawDateTime[3]}", out int nMins) || nMins < 0)
                            {
                                return false;
                            }

                            time = new TimeUnit(nHours, nMins, 0);
                        }
                    }
                    break;
                case 5:
                    {
                        if (_totalTimeUnit is not null)
                        {
                            time = _totalTimeUnit;
                        }
                        else
                        {
                            // Five digits read as H MM SS, so "13015" gives 1 h 30 min 15 s.
                            if (!int.TryParse($"{rawDateTime[0]}", out int nHours) || nHours < 0)
                            {
                                return false;
                            }
                            if (!int.TryParse($"{rawDateTime[1]}{rawDateTime[2]}", out int nMins) || nMins < 0)
                            {
                                return false;
                            }
                            if (!int.TryParse($"{rawDateTime[3]}{rawDateTime[4]}", out int nSeconds) || nSeconds < 0)
                            {
                                return false;
                            }

                            time = new TimeUnit(nHours, nMins, nSeconds);
                        }
                    }
                    break;
                case 6:
                    {
                        if (_totalTimeUnit is not null)
                        {
                            time = _totalTimeUnit;
                        }
                        else
                        {
                            // Six digits read as HH MM SS, so "021530" gives 2 h 15 min 30 s.
                            if (!int.TryParse($"{rawDateTime[0]}{rawDateTime[1]}", out int nHours) || nHours < 0)
                            {
                                return false;
                            }
                            if (!int.TryParse($"{rawDateTime[2]}{rawDateTime[3]}", out int nMins) || nMins < 0)
                            {
                                return false;
                            }
                            if (!int.TryParse($"{rawDateTime[4]}{rawDateTime[5]}", out int nSeconds) || nSeconds < 0)
                            {
                                return false;
                            }

                            time = new TimeUnit(nHours, nMins, nSeconds);
                        }
                    }
                    break;
                case 7:
                    {
                        if (_totalTimeUnit is not null)
                        {
                            time = _totalTimeUnit;
                        }
                        else
                        {
                            // Seven digits read as HHH MM SS, so "1001530" gives 100 h 15 min 30
                            // s.
                            if (!int.TryParse($"{rawDateTime[0]}{rawDateTime[1]}{rawDateTime[2]}", out int nHours) || nHours < 0)
                            {
                                return false;
                            }
                            if (!int.TryParse($"{rawDateTime[3]}{rawDateTime[4]}", out int nMins) || nMins < 0)
                            {
                                return false;
                            }
                            if (!int.TryParse($"{rawDateTime[5]}{rawDateTime[6]}", out int nSeconds) || nSeconds < 0)
                            {
                                return false;
                            }

                            time = new TimeUnit(nHours, nMins, nSeconds);
                        }
                    }
                    break;
                default:
                    return false;
            }

            if (time is not null)
            {
                // The normalised parts are padded and handed to DateTimeUtil, whose TimeSpan
                // becomes the output. A rejection there fails the whole parse.
                if (!DateTimeUtil.TryParseExactTimeSpan(DateTimeUtil.AddLeadingZero(time.Hours.ToString()), DateTimeUtil.AddLeadingZero(time.Minutes.ToString()), DateTimeUtil.AddLeadingZero(time.Seconds.ToString()), out duration))
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

            // Hours come from TotalHours, so a duration longer than one day is reported as, say,
            // 26 rather than 2.
            hours = ((int)duration.TotalHours).ToString();
            minutes = duration.Minutes.ToString();
            seconds = duration.Seconds.ToString();
            return true;
        }

        protected override bool Validate(DateTimeParserData data)
        {
            // The field is cleared first so that a sum from an earlier call on this instance is
            // never reused.
            _totalTimeUnit = null;

            // A duration with an am/pm marker is refused.
            if (data.ContainsAmPm || data.OriginalDateTime is null)
            {
                return false;
            }

            try
            {
                string[] parts;
                List<TimeUnit> units = new List<TimeUnit>();

                // OriginalDateTime is lowercase, so these case-sensitive splits match input typed
                // in either case.
                if (data.ContainsHours)
                {
                    // With an hour letter, the text before the first 'h' is the hours, so
                    // "1h30m15s" splits into "1" and "30m15s".
                    parts = data.OriginalDateTime.Split('h');
                    units.Add(new TimeUnit(parts[0], TimeUnit.HOURS));

                    if (data.ContainsMinutes)
                    {
                        // Colons are dropped and the remainder is split at 'm'. "30m15s" gives
                        // "30" and "15s", while "30min" gives "30" and "in".
                        var rest = parts[1].Replace(":", string.Empty).Split('m');
                        units.Add(new TimeUnit(rest[0], TimeUnit.MINUTES));

                        if (data.ContainsSeconds)
                        {
                            // Removing "in" strips what is left of "min", so "in15s" becomes "15s"
                            // and then "15".
                            var last = rest[1].Replace(":", string.Empty).Replace("in", string.Empty).Split('s');
                            units.Add(new TimeUnit(last[0], TimeUnit.SECONDS));
                        }
                    }
                    else
                    {
                        if (data.ContainsSeconds)
                        {
                            // Without minutes, the seconds follow the hours directly, so "1h15s"
                            // gives 1 h and 15 s.
                            var last = parts[1].Replace(":", string.Empty).Split('s');
                            units.Add(new TimeUnit(last[0], TimeUnit.SECONDS));
                        }
                    }
                }
                else
                {
                    if (data.ContainsMinutes)
                    {
                        // Without hours, the text before the first 'm' is the minutes. "90m" gives
                        // 90, which TimeUnit turns into 1 h 30 min.
                        parts = data.OriginalDateTime.Split('m');
                        units.Add(new TimeUnit(parts[0], TimeUnit.MINUTES));

                        if (data.ContainsSeconds)
                        {
                            var last = parts[1].Replace(":", string.Empty).Replace("in", string.Empty).Split('s');
                            units.Add(new TimeUnit(last[0], TimeUnit.SECONDS));
                        }
                    }
                    else
                    {
                        if (data.ContainsSeconds)
                        {
                            // Seconds alone are also normalised, so "90s" becomes 1 min 30 s.
                            parts = data.OriginalDateTime.Split('s');
                            units.Add(new TimeUnit(parts[0], TimeUnit.SECONDS));
                        }
                        else
                        {
                            if (data.ContainsTwoDots)
                            {
                                // In colon form, "1:30" is hours and minutes and "1:30:15" adds
                                // seconds. Fewer than two or more than three parts fail.
                                parts = data.OriginalDateTime.Split(':');
                                if (parts is null || parts.Length < 2 || parts.Length > 3)
                                {
                                    return false;
                                }

                                units.Add(new TimeUnit(parts[0], TimeUnit.HOURS));
                                units.Add(new TimeUnit(parts[1], TimeUnit.MINUTES));

                                if (parts.Length == 3)
                                {
                                    units.Add(new TimeUnit(parts[2], TimeUnit.SECONDS));
                                }
                            }
                            else
                            {
                                if (data.ContainsDecimal)
                                {
                                    // A lone decimal number such as "1.5" is taken as hours.
                                    units.Add(new TimeUnit(data.OriginalDateTime, TimeUnit.HOURS));
                                }
                            }
                        }
                    }
                }

                // When no units were found, as with bare digits, _totalTimeUnit stays null but
                // validation still passes. That leaves TryParse to slice the digits.
                if (units.Count > 0)
                {
                    // A single bad component rejects the whole input.
                    if (units.Any(x => !x.IsValid))
                    {
                        return false;
                    }

                    _totalTimeUnit = TimeUnit.CumulateTimeUnits(units);
                }

                return true;
            }
            catch
            {
                // Index or parse exceptions from malformed pieces end as a failed validation.
                return false;
            }
        }
    }
}
