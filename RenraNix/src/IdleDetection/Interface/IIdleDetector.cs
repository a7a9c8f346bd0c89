/*
 * Declares an idle timer bound to the time-tracker view model. It can start, stop, reset and
 * restart the timer, report idle time and state, and check whether an entry can be checked for
 * idle. It handles idle for a running entry after a stop result and takes timer-start changes with
 * the running entry.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using RenraNix.Handlers.Interfaces;

using Garlelio.Shared.Enums;
using Garlelio.Shared.Model;

namespace RenraNix.IdleDetection.Interface
{
    public interface IIdleDetector : ITimeTrackerViewModelAware
    {
        bool IsRunning { get; }
        bool HasEnoughIdleTime { get; }
        bool HandlingIdleIsInProgress { get; }

        TimeSpan IdleTime { get; }

        void Reset ();
        void StopIdleTimer ();
        void StartIdleTimer ();
        void ResetAndRestartIdleTimer ();
        bool CanCheckIdle (TimeEntry timeEntry);
        /// <summary>
        /// timeEntryToContinue and disabledOptions both default to null.
        /// </summary>
        Task HandleIdleAsync (TimeEntry runningEntry, StopTimerResult stopResult, bool fromSocket, TimeEntry timeEntryToContinue = null, List<IdleOption> disabledOptions = null);
        void HandleIdleTimerOnStartedChanged (bool isTimerStarted, TimeEntry runningEntry);
    }
}
