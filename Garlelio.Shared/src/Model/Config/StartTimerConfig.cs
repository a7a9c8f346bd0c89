/*
 * Options for starting a timer. Every constructor argument is optional and copied unchanged into a
 * settable property. So new StartTimerConfig() gives a REGULAR timer with no entry, no start time,
 * no predefined type or tracking mode, and all flags false.
 */
using Garlelio.Shared.Enums;
using System;

namespace Garlelio.Shared.Model.Config
{
    public class StartTimerConfig
    {
        public StartTimerConfig(TimerType timerType = TimerType.REGULAR, bool setDefaultProject = false, TimeEntry timeEntryToStart = null, DateTime? startTime = null, bool setCachedDescription = false, bool syncTrackingModeWithServer = false
            , string predefinedEntryType = null
            , TimeTrackingMode? predefinedTrackingMode = null)
        {
            TimerType = timerType;
            SetDefaultProject = setDefaultProject;
            StartTime = startTime;
            TimeEntryToStart = timeEntryToStart;
            SetCachedDescription = setCachedDescription;
            SyncTrackingModeWithServer = syncTrackingModeWithServer;
            PredefinedEntryType = predefinedEntryType;
            PredefinedTrackingMode = predefinedTrackingMode;
        }

        public TimerType TimerType { get; set; }
        public bool SetDefaultProject { get; set; }
        /// <summary>
        /// Null means no start time was supplied; the value is not compared with any clock here.
        /// </summary>
        public DateTime? StartTime { get; set; }
        public TimeEntry TimeEntryToStart { get; set; }
        public bool SetCachedDescription { get; set; }
        public bool SyncTrackingModeWithServer { get; set; }
        public string PredefinedEntryType { get; set; }
        /// <summary>
        /// Nullable, so leaving it null is distinct from every TimeTrackingMode value.
        /// </summary>
        public TimeTrackingMode? PredefinedTrackingMode { get; set; }
    }
}
