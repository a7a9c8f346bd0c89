/*
 * Options for stopping a timer. Values passed to the constructor are read-only afterwards.
 * FromShutdownEvent and IgnoreStoppingAlreadyInProgress can only be set after construction and
 * start as false.
 */
using Garlelio.Shared.Enums;
using System;
using System.Collections.Generic;

namespace Garlelio.Shared.Model.Config
{
    public class StopTimerConfig
    {
        public StopTimerConfig(bool fromSocket = false, TimeEntry timeEntryToContinue = null, bool forceStop = false, bool renderEntries = true, List<IdleOption> disabledIdleOptions = null, TimeSpan? customDuration = null, Action<StopTimerResult> onTimerStopped = null, bool alsoStopPomodoroTimers = true)
        {
            FromSocket = fromSocket;
            TimeEntryToContinue = timeEntryToContinue;
            ForceStop = forceStop;
            // The renderEntries argument is stored in RenderEntres and defaults to true, as
            // AlsoStopPomodoroTimers does.
            RenderEntres = renderEntries;
            DisabledIdleOptions = disabledIdleOptions;
            OnTimerStopped = onTimerStopped;
            CustomDuration = customDuration;
            AlsoStopPomodoroTimers = alsoStopPomodoroTimers;
        }

        public bool FromSocket { get; private set; }
        public TimeEntry TimeEntryToContinue { get; private set; }
        public bool ForceStop { get; private set; }
        public bool RenderEntres { get; private set; }
        public List<IdleOption> DisabledIdleOptions { get; private set; }
        /// <summary>
        /// Callback that receives the StopTimerResult; null when no callback was given.
        /// </summary>
        public Action<StopTimerResult> OnTimerStopped { get; private set; }
        /// <summary>
        /// Null when no custom duration is given.
        /// </summary>
        public TimeSpan? CustomDuration { get; private set; }
        public bool AlsoStopPomodoroTimers { get; private set; }
        public bool FromShutdownEvent { get; set; }
        public bool IgnoreStoppingAlreadyInProgress { get; set; }
    }
}
