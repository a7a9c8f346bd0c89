/*
 * Declares pomodoro and break timers as IAppTimer instances, with start and stop for each or both.
 * It also covers notifications for an entry and a hook for timer start changes.
 */
using Garlelio.Shared.Model;
using Garlelio.Shared.Timers;

using RenraNix.Handlers.Interfaces;

namespace RenraNix.Pomodoro
{
    public interface IPomodoroFeature : ITimeTrackerViewModelAware
    {
        IAppTimer PomodoroBreakTimer { get; }
        IAppTimer PomodoroTimer { get; }
        bool IsAnyTimerRunning { get; }

        void HandleNotificationsForTimeEntry (TimeEntry timeEntry);
        void StartPomodoro ();
        void StartPomodoroBreak ();
        void StopPomodoro ();
        void StopPomodoroBreak ();
        void StopPomodoroAndPomodoroBreak ();
        void HandlePomodoroTimersOnStartedChanged (bool isTimerStarted, TimeEntry runningEntry);
    }
}
