/*
 * Stores a user's preferences as one serializable object: date and time formats, time zone, week
 * start, notification and feature toggles, dashboard and theme choices, and summary report
 * grouping. Most toggles are bools marked JsonCustom. A few values are nullable or nested, so
 * unset can differ from a default value.
 */
using System;
using System.Xml.Serialization;
using Garlelio.Shared.JsonConverters;
using Garlelio.Shared.Model.Base;

namespace Garlelio.Shared.Model
{
    [Serializable]
    public class Settings : BaseModel
    {
        public string dateFormat { get; set; }

        [JsonCustom]
        public bool groupSimilarEntriesDisabled { get; set; }

        [JsonCustom]
        public bool multiFactorEnabled { get; set; }

        /// <summary>
        /// Stored as a string, like the other format and time fields here.
        /// </summary>
        public string myStartOfDay { get; set; }
        public string timeFormat { get; set; }

        [JsonCustom]
        public bool timeTrackingManual { get; set; }

        public string timeZone { get; set; }
        public string weekStart { get; set; }

        [JsonCustom]
        public bool sendNewsletter { get; set; }

        [JsonCustom]
        public bool weeklyUpdates { get; set; }

        [JsonCustom]
        public bool longRunning { get; set; }

        [JsonCustom]
        public bool scheduledReports { get; set; }

        [JsonCustom]
        public bool approval { get; set; }

        [JsonCustom]
        public bool pto { get; set; }

        [JsonCustom]
        public bool alerts { get; set; }

        [JsonCustom]
        public bool reminders { get; set; }

        [JsonCustom]
        public bool onboarding { get; set; }

        [JsonCustom]
        public bool invoiceReminders { get; set; }
        [JsonCustom]
        public bool isCompactViewOn { get; set; }

        /// <summary>
        /// Both dashboard values are free strings, with nothing here restricting them.
        /// </summary>
        public string dashboardSelection { get; set; }
        public string dashboardViewType { get; set; }

        [JsonCustom]
        public bool dashboardPinToTop { get; set; }

        /// <summary>
        /// Nullable, so an unset value differs from 0.
        /// </summary>
        public int? projectListCollapse { get; set; }

        [JsonCustom]
        public bool collapseAllProjectLists { get; set; }

        [JsonCustom]
        public bool darkTheme { get; set; }

        [JsonCustom]
        public bool projectPickerSpecialFilter { get; set; }

        /// <summary>
        /// The language is kept as a string.
        /// </summary>
        public string lang { get; set; }

        [JsonCustom]
        public bool scheduling { get; set; }
        [JsonCustom]
        public bool showOnlyWorkingDays { get; set; }
        /// <summary>
        /// Held as a string, separate from the darkTheme flag.
        /// </summary>
        public string theme { get;set; }
        /// <summary>
        /// Null until assigned, so readers should allow for a missing value.
        /// </summary>
        public SummaryReportSettings summaryReportSettings { get; set; }

    }

    /// <summary>
    /// Holds the group and subgroup choices for the summary report.
    /// </summary>
    public class SummaryReportSettings : BaseModel
    {
        public string group { get; set; }
        public string subgroup { get; set; }
    }
}
