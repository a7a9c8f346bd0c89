using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Garlelio.Shared.Helpers
{
    public static class TimeZoneUtil
    {
        public static event Action<TimeZoneInfo> TimeZoneChanged;
        private static readonly ConcurrentDictionary<string, TimeZoneInfo> _cachedTimeZoneInfos = new ConcurrentDictionary<string, TimeZoneInfo>();
        private static TimeZoneInfo _timeZone;

        // Keep it just for the compability, sets/gets in this class are not used
        public static string TimeFormat { get; set; }

        public static TimeZoneInfo TimeZone
        {
            get { return _timeZone; }
            set
            {
                var oldTimeZone = _timeZone;
                _timeZone = value;

                // Fires on the first assignment, and afterwards only when the current UTC offset
                // differs; setting null later never fires.
                if (oldTimeZone == null || value != null && value.GetUtcOffset(DateTime.UtcNow) != oldTimeZone.GetUtcOffset(DateTime.UtcNow))
                    TimeZoneChanged?.Invoke(value);
            }
        }

        public static DateTime CurrentTimeInAppTimeZone
        {
            get { return TimeZone != null ? ConvertFromUtc(DateTime.UtcNow, TimeZone) : DateTime.UtcNow; }
        }

        /// <summary>
        /// Measured against the app time zone, falling back to UTC when none is set.
        /// </summary>
        public static double MilisecondsUntilMidnight => DateTimeUtil.CalculateMillisecondsUntilMidnight(CurrentTimeInAppTimeZone);

        // Returns an IANA identifier for the local machine's time zone (e.g. "Europe/Berlin").
        // When the local zone has no IANA id, it is resolved in this order:
        //   1. Windows ID + region, or Windows ID alone, preferring the candidate matching the machine's UTC offset.
        //   2. NodaTime's own TZDB system default.
        //   3. Last resort: hand back TimeZoneInfo.Local.Id unchanged.
        public static string GetLocalIanaId()
        {
            if (TimeZoneInfo.Local.HasIanaId)
                return TimeZoneInfo.Local.Id;

            // Used only when the current region can't be read.
            var machineRegion = "US";

            try
            {
                machineRegion = System.Globalization.RegionInfo.CurrentRegion.TwoLetterISORegionName;
            }
            catch { }

            var offset = TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow);
            var resolved = ResolveIanaFromWindows(TimeZoneInfo.Local.Id, machineRegion, offset);

            if (resolved != null)
                return resolved;

            try
            {
                var tzdbFallback = NodaTime.DateTimeZoneProviders.Tzdb.GetSystemDefault();
                if (tzdbFallback != null)
                    return tzdbFallback.Id;
            }
            catch { }

            // Last resort - give back Windows' own answer rather than crashing the whole app.
            return TimeZoneInfo.Local.Id;
        }

        // Prefers the region-specific candidate, then the plain Windows id candidate, whichever
        // matches the machine's current UTC offset; otherwise returns the first candidate found.
        internal static string ResolveIanaFromWindows(string windowsId, string regionName, TimeSpan machineOffset)
        {
            string withRegion = null;
            string basic = null;

            // The region-specific candidate is tried first; if its offset doesn't match the
            // machine's, it is still kept as the fallback.
            if (!string.IsNullOrWhiteSpace(regionName) && TimeZoneInfo.TryConvertWindowsIdToIanaId(windowsId, regionName, out withRegion))
            {
                if (GetCurrentOffset(withRegion) == machineOffset)
                    return withRegion;
            }

            if (TimeZoneInfo.TryConvertWindowsIdToIanaId(windowsId, out basic))
            {
                if (GetCurrentOffset(basic) == machineOffset)
                    return basic;
            }

            // Null when neither conversion succeeded.
            return withRegion ?? basic;
        }

        // Offset look-up uses NodaTime's TZDB.
        private static TimeSpan? GetCurrentOffset(string ianaId)
        {
            if (string.IsNullOrWhiteSpace(ianaId))
                return null;

            var zone = NodaTime.DateTimeZoneProviders.Tzdb.GetZoneOrNull(ianaId);
            if (zone == null)
                return null;

            // Offset at the current instant, so it changes across DST transitions.
            return zone.GetUtcOffset(NodaTime.SystemClock.Instance.GetCurrentInstant()).ToTimeSpan();
        }

        // Caches one TimeZoneInfo per IANA id. Zones known to NodaTime get a custom zone with their
        // current UTC offset; others are looked up through their Windows id.
        public static TimeZoneInfo GetTimeZoneInfo(string timeZoneIana)
        {
            // Cached zones hold a fixed offset taken when first requested; later DST changes are
            // not reflected for that id.
            return _cachedTimeZoneInfos.GetOrAdd(timeZoneIana, iana =>
            {
                var offset = GetCurrentOffset(iana);
                if (offset.HasValue)
                    return TimeZoneInfo.CreateCustomTimeZone(iana, offset.Value, iana, iana);

                if (!TimeZoneInfo.TryConvertIanaIdToWindowsId(iana, out var windowsId))
                    throw new KeyNotFoundException();
                return TimeZoneInfo.FindSystemTimeZoneById(windowsId);
            });
        }

        // Conversions go through NodaTime when the id is a known IANA zone, otherwise through TimeZoneInfo.

        public static DateTime ConvertFromUtc(DateTime utc, string ianaId)
        {
            var zone = ResolveZoneOrNull(ianaId);
            if (zone is null)
                return utc;

            // Values within a day of DateTime's limits are returned unchanged, as shifting them by
            // an offset could overflow.
            if (IsNearDateTimeBoundary(utc))
                return utc;

            var ldt = NodaTime.Instant.FromDateTimeUtc(DateTime.SpecifyKind(utc, DateTimeKind.Utc))
                                      .InZone(zone)
                                      .LocalDateTime;

            return DateTime.SpecifyKind(ldt.ToDateTimeUnspecified(), DateTimeKind.Unspecified);
        }

        public static DateTime ConvertFromUtc(this DateTime utc, TimeZoneInfo zone)
        {
            if (zone is null)
                return utc;

            // A TimeZoneInfo whose Id is a TZDB id goes through NodaTime, so both overloads agree.
            if (ResolveZoneOrNull(zone.Id) is not null)
                return ConvertFromUtc(utc, zone.Id);

            return TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(utc, DateTimeKind.Utc), zone);
        }

        public static DateTime ConvertToUtc(DateTime local, string ianaId)
        {
            var zone = ResolveZoneOrNull(ianaId);
            if (zone is null)
                return DateTime.SpecifyKind(local, DateTimeKind.Utc);  // can't resolve - treat the value as already UTC

            if (IsNearDateTimeBoundary(local))
                return DateTime.SpecifyKind(local, DateTimeKind.Utc);

            var ldt = NodaTime.LocalDateTime.FromDateTime(DateTime.SpecifyKind(local, DateTimeKind.Unspecified));
            // Lenient mapping moves a time inside a spring-forward gap later by the gap length,
            // and picks the earlier of two ambiguous times.
            var instant = ldt.InZoneLeniently(zone).ToInstant();

            return instant.ToDateTimeUtc();
        }

        private static bool IsNearDateTimeBoundary(DateTime value)
        {
            return value <= DateTime.MinValue.AddDays(1) || value >= DateTime.MaxValue.AddDays(-1);
        }

        public static DateTime ConvertToUtc(DateTime local, TimeZoneInfo zone)
        {
            if (zone is null)
                return DateTime.SpecifyKind(local, DateTimeKind.Utc);  // preserve the existing fallback behaviour

            if (ResolveZoneOrNull(zone.Id) is not null)
                return ConvertToUtc(local, zone.Id);

            return TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(local, DateTimeKind.Unspecified), zone);
        }

        // True if the wall clock reading 'local' doesn't exist in the zone
        // (falls inside the gap a spring-forward DST change creates).
        public static bool IsInvalidLocalTime(DateTime local, string ianaId)
        {
            var zone = ResolveZoneOrNull(ianaId);
            if (zone is null)
                return false; // unknown zone - no gap detection

            var ldt = NodaTime.LocalDateTime.FromDateTime(DateTime.SpecifyKind(local, DateTimeKind.Unspecified));
            // Zero mappings means the time is in a gap; ambiguous times give two and count as
            // valid.
            return zone.MapLocal(ldt).Count == 0;
        }

        public static bool IsInvalidLocalTime(DateTime local, TimeZoneInfo zone)
        {
            if (zone is null)
                return false;

            if (ResolveZoneOrNull(zone.Id) is not null)
                return IsInvalidLocalTime(local, zone.Id);

            return zone.IsInvalidTime(DateTime.SpecifyKind(local, DateTimeKind.Unspecified));
        }

        private static NodaTime.DateTimeZone ResolveZoneOrNull(string ianaId)
        {
            return !string.IsNullOrWhiteSpace(ianaId) ? NodaTime.DateTimeZoneProviders.Tzdb.GetZoneOrNull(ianaId) : null;
        }

        public static bool SameUtcOffset(string zone1Iana, string zone2Iana)
        {
            var offset1 = GetCurrentOffset(zone1Iana);
            var offset2 = GetCurrentOffset(zone2Iana);

            // Any unknown or empty id gives false, even when both are unknown.
            if (offset1 == null || offset2 == null)
                return false;

            return offset1 == offset2;
        }
    }
}
