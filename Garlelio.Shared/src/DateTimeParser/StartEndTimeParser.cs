/*
 * Parses clock times for the start and end fields. Validate admits at most one ':', '.' or ','
 * separator, no h, m or s unit letters, and at most four characters in RawDateTime. TryParse then
 * reads that string by length into hour and minute and carries minutes of 60 or more into the next
 * hour. The padded parts and any am/pm marker go to DateTimeUtil, whose DateTime supplies the
 * outputs.
 */
using Garlelio.Shared.DateTimeParser.Base;
using Garlelio.Shared.Enums;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Model;
using System;
using System.Linq;

namespace Garlelio.Shared.DateTimeParser
{
    public class StartEndTimeParser : DateTimeParserBase
    {
        protected override bool TryParse(DateTimeParserData data, DurationFormat durationFormat, out string hours, out string minutes, out string seconds)
        {
            hours = "00";
            minutes = "00";
            seconds = "00";

            string rawDateTime;
            string ampm;
            DateTime dateTime;

            string resultHour;
            string resultMinute;
            string resultSecond;

            int nHour = 0;
            int nMinute = 0;

            if (data is null)
            {
                return false;
            }

            rawDateTime = data.RawDateTime;
            ampm = data.AmPm;

            resultHour = "00";
            resultMinute = "00";
            resultSecond = "00";

            switch (rawDateTime?.Length)
            {
                // A single digit is the hour, so "9" gives 9:00.
                case 1:
                    {
                        resultHour = rawDateTime;
                    }
                    break;
                case 2:
                    {
                        if (!int.TryParse($"{rawDateTime}", out nHour) || nHour < 0)
                        {
                            return false;
                        }

                        // With a separator present or a value above 24, the two digits split into
                        // hour and minute, so "95" gives hour 9 and minute 5. Otherwise "14" is
                        // hour 14 and minute 0.
                        if (data.ContainsDecimal || data.ContainsTwoDots || nHour > 24)
                        {
                            resultHour = rawDateTime[0].ToString();
                            resultMinute = rawDateTime[1].ToString();
                        }
                        else
                        {
                            resultHour = rawDateTime;
                        }
                    }
                    break;
                case 3:
                    {
                        // A colon and a decimal mark together are refused.
                        if (data.ContainsTwoDots && data.ContainsDecimal)
                        {
                            return false;
                        }

                        if (data.ContainsDecimal || data.ContainsTwoDots)
                        {
                            // The last non-digit character in the separated string becomes the
                            // split character, so "9.30" splits at '.' into 9 and 30. Anything
                            // other than exactly two parts fails.
                            char separator = ':';
                            for (int i = 0; i < data.RawDateTimeIncludingSeparators?.Length; i++)
                            {
                                var currentIsDigit = char.IsDigit(data.RawDateTimeIncludingSeparators[i]);
                                if (!currentIsDigit)
                                {
                                    separator = data.RawDateTimeIncludingSeparators[i];
                                }
                            }

                            var parts = data.RawDateTimeIncludingSeparators?.Split(separator);
                            if (parts is null || parts.Length != 2)
                            {
                                return false;
                            }
                            if (!int.TryParse(parts[0], out nHour) || nHour < 0)
                            {
                                return false;
                            }
                            if (!int.TryParse(parts[1], out nMinute) || nMinute < 0)
                            {
                                return false;
                            }
                        }
                        else
                        {
                            // Without a separator, the digits read as H MM, so "930" gives 9:30.
                            if (!int.TryParse(rawDateTime[0].ToString(), out nHour) || nHour < 0)
                            {
                                return false;
                            }
                            if (!int.TryParse($"{rawDateTime[1]}{rawDateTime[2]}", out nMinute) || nMinute < 0)
                            {
                                return false;
                            }
                        }

                        // Minutes of 60 or more carry one hour, so "975" gives 10:15, and from
                        // hour 23 the hour wraps to 0. Only one carry happens, which covers
                        // two-digit minutes up to 99.
                        if (nMinute >= 60)
                        {
                            nHour = nHour == 23 ? 0 : nHour + 1;
                            nMinute -= 60;
                        }

                        resultHour = nHour.ToString();
                        resultMinute = nMinute.ToString();
                    }
                    break;
                case 4:
                    {
                        if (data.ContainsTwoDots && data.ContainsDecimal)
                        {
                            return false;
                        }

                        if (data.ContainsDecimal || data.ContainsTwoDots)
                        {
                            if (!string.IsNullOrEmpty(data.RawDateTimeIncludingSeparators))
                            {
                                // When a separator is present, it must sit at index 2, which is
                                // the HH:MM shape. Input like "9:305" fails here.
                                if (data.RawDateTimeIncludingSeparators[2] != ':' &&
                                    data.RawDateTimeIncludingSeparators[2] != '.' &&
                                    data.RawDateTimeIncludingSeparators[2] != ',' &&
                                    data.RawDateTimeIncludingSeparators[2] != '\'')
                                {
                                    return false;
                                }
                            }
                        }

                        // Four digits read as HH MM, and the hours must be 0 to 23 before the
                        // minute carry. For example, "2375" gives 00:15.
                        if (!int.TryParse($"{rawDateTime[0]}{rawDateTime[1]}", out nHour) || nHour < 0 || nHour >= 24)
                        {
                            return false;
                        }
                        if (!int.TryParse($"{rawDateTime[2]}{rawDateTime[3]}", out nMinute) || nMinute < 0)
                        {
                            return false;
                        }

                        if (nMinute >= 60)
                        {
                            nHour = nHour == 23 ? 0 : nHour + 1;
                            nMinute -= 60;
                        }

                        resultHour = nHour.ToString();
                        resultMinute = nMinute.ToString();
                    }
                    break;
                default:
                    return false;
            }

            // DateTimeUtil combines the padded parts with the am/pm marker. Its DateTime supplies
            // the outputs, so hours come out in 0 to 23.
            if (!DateTimeUtil.TryParseExactDateTime(DateTimeUtil.AddLeadingZero(resultHour), DateTimeUtil.AddLeadingZero(resultMinute), DateTimeUtil.AddLeadingZero(resultSecond), ampm, out dateTime))
            {
                return false;
            }

            hours = dateTime.Hour.ToString();
            minutes = dateTime.Minute.ToString();
            seconds = dateTime.Second.ToString();

            return true;
        }

        protected override bool Validate(DateTimeParserData data)
        {
            // Every ':', '.' and ',' is counted together. A null OriginalDateTime makes the sum
            // null, and ?? turns it into 0. Two or more separators fail, as in "9:30:15".
            int totalHoursCount = data.OriginalDateTime?.Count(x => x == ':') + data.OriginalDateTime?.Count(x => x == '.') + data.OriginalDateTime?.Count(x => x == ',') ?? 0;
            if (totalHoursCount > 1)
            {
                return false;
            }

            // Unit letters mark a duration rather than a clock time. "9am" still passes because
            // ContainsMinutes ignores a bare 'm' when am/pm is present.
            if (data.ContainsSeconds || data.ContainsMinutes || data.ContainsHours || data.RawDateTime?.Length > 4)
            {
                return false;
            }

            return true;
        }
    }
}
