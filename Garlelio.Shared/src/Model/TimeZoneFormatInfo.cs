/*
 * Holds app-wide time zone and time format settings as static state and derives the current
 * app-local time from them. Setting TimeZone can raise TimeZoneChanged, CurrentTimeInAppTimeZone
 * falls back to UTC while no zone is set, and the midnight countdown is computed from that time.
 * GetTimeZoneInfo maps IANA ids to Windows ids and caches the result per id.
 */
using System;
using System.Collections.Concurrent;
using Garlelio.Shared.Helpers;
using TimeZoneConverter;

namespace Garlelio.Shared.Model
{
    public static class TimeZoneFormatInfo
    {
        private static TimeZoneInfo _timeZone;

        public static event Action<TimeZoneInfo> TimeZoneChanged;

        public static string TimeFormat { get; set; }

        public static TimeZoneInfo TimeZone
        {
            get => _timeZone;
            set
            {
                var oldTimeZone = _timeZone;
                _timeZone = value;
                // Fires on the first assignment, even of null, or when the base offset differs;
                // same-offset switches or setting null over a zone raise nothing.
                if (oldTimeZone == null || (value != null && value.BaseUtcOffset != oldTimeZone.BaseUtcOffset))
                {
                    TimeZoneChanged?.Invoke(value);
                }
            }
        }

        public static DateTime CurrentTimeInAppTimeZone
        {
            get
            {
                if (TimeZone != null)
                {
                    return TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, TimeZone);
                }
                return DateTime.UtcNow;
            }
        }

        public static double MilisecondsUntilMidnight => DateTimeUtil.CalculateMillisecondsUntilMidnight(CurrentTimeInAppTimeZone);

        private static readonly ConcurrentDictionary<string, TimeZoneInfo> _cachedTimeZoneInfos = new ConcurrentDictionary<string, TimeZoneInfo>();

        public static TimeZoneInfo GetTimeZoneInfo(string timeZone)
        {
            // A null id throws; if the factory throws, nothing is cached.
            return _cachedTimeZoneInfos.GetOrAdd(timeZone,
                tz => TimeZoneInfo.FindSystemTimeZoneById(TZConvert.IanaToWindows(tz)));
        }
    }
}
