/*
 * Exposes one time entry and its precomputed duration as display strings for a row. It converts
 * the UTC interval into the configured time zone and formats the duration through DateTimeUtil.
 */
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Model;
using RenraNix.ViewModels.Base;
using RenraNix.ViewModels.Interfaces;
using System;

namespace RenraNix.ViewModels
{
    public class TimeEntryItemControlViewModel : ViewModelBase
    {
        public TimeEntryItemControlViewModel(TimeEntry timeEntry,
            TimeSpan timeSpan,
            ITimeTrackerViewModel timeTrackerViewModel)
        {
            TimeEntry = timeEntry;
            TimeSpan = timeSpan;
            TimeTrackerViewModel = timeTrackerViewModel;
        }

        /// <summary>
        /// Both ends are converted from UTC to TimeZoneFormatInfo.TimeZone and joined by a hyphen,
        /// and end.Value requires the end to be set. For example, 13:00–14:30 UTC in a UTC+2 zone
        /// with an "HH:mm" format gives "15:00-16:30".
        /// </summary>
        public string StartEndTime => TimeZoneInfo.ConvertTimeFromUtc(TimeEntry.timeInterval.start, TimeZoneFormatInfo.TimeZone).ToString(TimeZoneFormatInfo.TimeFormat, AppCulture.CurrentCulture)
                                      +
                                      "-"
                                      + TimeZoneInfo.ConvertTimeFromUtc(TimeEntry.timeInterval.end.Value, TimeZoneFormatInfo.TimeZone).ToString(TimeZoneFormatInfo.TimeFormat, AppCulture.CurrentCulture);
        public TimeEntry TimeEntry { get; set; }
        public TimeSpan TimeSpan { get; }

        /// <summary>
        /// Formats the fixed duration given at construction, using ":" as the separator, so the
        /// text never changes for this instance.
        /// </summary>
        public string TimeSpanString => DateTimeUtil.FormatTimeSpan(TimeSpan, DurationFormat, NumberFormat, ":", "", "", "", true);
        public ITimeTrackerViewModel TimeTrackerViewModel { get; }
    }
}
