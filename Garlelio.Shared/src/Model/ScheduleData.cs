/*
 * Holds a weekly schedule: a master active flag, one flag for each weekday, and start and stop
 * times.
 */
using System;

namespace Garlelio.Shared.Model
{
    public class ScheduleData
    {
        public bool ScheduleActive { get; set; }
        public bool ScheduleOnMonday { get; set; }
        public bool ScheduleOnTuesday { get; set; }
        public bool ScheduleOnWednesday { get; set; }
        public bool ScheduleOnThursday { get; set; }
        public bool ScheduleOnFriday { get; set; }
        public bool ScheduleOnSaturday { get; set; }
        public bool ScheduleOnSunday { get; set; }
        /// <summary>
        /// Both times are plain DateTime values. Nothing here relates one to the other.
        /// </summary>
        public DateTime StartSchedule { get; set; }
        public DateTime StopSchedule { get; set; }
    }
}
