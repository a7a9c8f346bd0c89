/*
 * Holds a workspace's settings: billing, formatting, required-field, creation-permission,
 * screenshot, time-off and tracking options, mostly as JsonCustom-marked flags. TimeEntryContainer
 * passes numberFormat, and the result of GetDurationFormat on these settings, to
 * DateTimeUtil.FormatTimeSpan when it formats DisplaySpan.
 */
using System;

using Garlelio.Shared.JsonConverters;

namespace Garlelio.Shared.Model
{
    [Serializable]
    public class WorkspaceSettings
    {
        [JsonCustom]
        public bool activeBillableHours { get; set; }
        public ApprovalSettings approvalSettings { get; set; }
        public BreakSettings breakSettings { get; set; }

        public CustomLabels customLabels { get; set; }

        [JsonCustom]
        public bool decimalFormat { get; set; }

        [JsonCustom]
        public bool defaultBillableProjects { get; set; }

        public EntityCreationPermissions entityCreationPermissions { get; set; }

        [JsonCustom]
        public bool forceDescription { get; set; }
        [JsonCustom]
        public bool forceProjects { get; set; }
        [JsonCustom]
        public bool forceTags { get; set; }
        [JsonCustom]
        public bool forceTasks { get; set; }
        [JsonCustom]
        public bool highResolutionScreenshots { get; set; }
        [JsonCustom]
        public bool isProjectPublicByDefault { get; set; }
        /// <summary>
        /// Nullable, so it is null when no lock value is present.
        /// </summary>
        public DateTime? lockTimeEntries { get; set; }
        [JsonCustom]
        public bool multiFactorEnabled { get; set; }
        public string numberFormat { get; set; }

        [JsonCustom]
        public bool onlyAdminsCanChangeBillableStatus { get; set; }

        [JsonCustom]
        public bool onlyAdminsCreateProject { get; set; }

        [JsonCustom]
        public bool onlyAdminsCreateTag { get; set; }

        [JsonCustom]
        public bool onlyAdminsCreateTask { get; set; }

        [JsonCustom]
        public bool projectFavorites { get; set; }
        [JsonCustom]
        public bool screenshotsEnabled { get; set; }
        [JsonCustom]
        public bool taskBillableEnabled { get; set; }
        public TimeOff timeOff { get; set; }
        public string timeTrackingMode { get; set; }
        public string timeViewMode { get; set; }
        /// <summary>
        /// Working days are held as strings, in the same shape as UserWorkCapacity.workingDays.
        /// </summary>
        public string[] workingDays { get; set; }

        [JsonCustom]
        public bool trackTimeDownToSecond { get; set; }
    }
}
