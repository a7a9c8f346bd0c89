/*
 * Schedules Pomodoro work and break reminders and shows them as Windows toast notifications. Two
 * AppTimer instances, one for work and one for breaks, call ShowPomodoroNotification or
 * ShowPomodoroBreakNotification when they fire. HandlePomodoroTimersOnStartedChanged starts or
 * stops the timers as tracking starts or stops. HandleNotificationsForTimeEntry resumes the
 * countdown from an existing entry's start time. Both notification callbacks read
 * TimeTrackerViewModel; if it is null, the exception is caught and logged and no toast appears.
 */
using System;
using Garlelio.Shared;
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Logger;
using Garlelio.Shared.Timers;
using RenraNix.Handlers.Interfaces;
using RenraNix.Localization;
using RenraNix.ViewModels.Interfaces;
using Microsoft.Toolkit.Uwp.Notifications;

namespace RenraNix.Pomodoro
{
    public class PomodoroFeature : IPomodoroFeature, ITimeTrackerViewModelAware
    {
        private readonly ISettingsHandler _settingsHandler;
        private readonly IPomodoroBreakEntriesHandler _pomodoroBreakEntriesHandler;
        /// <summary>
        /// Assigned from outside after construction; the callbacks use it to check whether tracking
        /// is on and what kind of entry is running.
        /// </summary>
        public ITimeTrackerViewModel TimeTrackerViewModel { get; set; }
        public IAppTimer PomodoroBreakTimer { get; }
        public IAppTimer PomodoroTimer { get; }

        /// <summary>
        /// Toasts are built only when the reported OS major version is 10 or higher; otherwise the
        /// callbacks stop both timers.
        /// </summary>
        private bool CanShowNotification => Environment.OSVersion.Version.Major >= 10;

        /// <summary>
        /// Converts the minutes setting to milliseconds on every read, so later setting changes are
        /// picked up. For example, 25 minutes gives 1,500,000. With no settings it falls back to
        /// 1000 ms.
        /// </summary>
        private int PomodoroTimerTimeMiliseconds =>
            _settingsHandler.TimeTrackingSettings == null ? 1000 :
            (int)TimeSpan.FromMinutes(_settingsHandler.TimeTrackingSettings.PomodoroTimerTime).TotalMilliseconds;

        private int PomodoroBreakTimerTimeMiliseconds =>
            _settingsHandler.TimeTrackingSettings == null ? 1000 :
             (int)TimeSpan.FromMinutes(_settingsHandler.TimeTrackingSettings.PomodoroBreakTime).TotalMilliseconds;

        /// <summary>
        /// True while either the work timer or the break timer runs.
        /// </summary>
        public bool IsAnyTimerRunning => PomodoroBreakTimer.IsRunning || PomodoroTimer.IsRunning;

        public PomodoroFeature(IPomodoroBreakEntriesHandler pomodoroBreakEntriesHandler, ISettingsHandler settingsHandler)
        {
            _settingsHandler = settingsHandler;
            _pomodoroBreakEntriesHandler = pomodoroBreakEntriesHandler;

            // The interval is read from settings at construction; StartPomodoro and
            // StartPomodoroBreak read it again before each start.
            PomodoroTimer = new AppTimer(ShowPomodoroNotification, null, PomodoroTimerTimeMiliseconds);
            PomodoroBreakTimer = new AppTimer(ShowPomodoroBreakNotification, null, PomodoroBreakTimerTimeMiliseconds);
        }

        public void HandleNotificationsForTimeEntry(Garlelio.Shared.Model.TimeEntry timeEntry)
        {
            // Does nothing when Pomodoro is disabled or no entry is given.
            if (_settingsHandler == null || !_settingsHandler.TimeTrackingSettings.PomodoroTimerEnabled || timeEntry == null)
                return;

            // Elapsed time is measured against the current UTC clock from the entry's start.
            var timeDifference = DateTime.UtcNow - timeEntry.timeInterval.start;
            if (timeEntry.IsBreakOrPomodoroBreakEntry(_pomodoroBreakEntriesHandler))
            {
                // If the break length has already passed, the reminder shows at once. Otherwise
                // the timer gets the full length plus what remains. With a 5-minute break started
                // 2 minutes ago, that is 300,000 and 300,000 - 120,000 = 180,000 ms.
                if (timeDifference.TotalMinutes > _settingsHandler.TimeTrackingSettings.PomodoroBreakTime)
                {
                    ShowPomodoroBreakNotification();
                }
                else
                {
                    PomodoroBreakTimer?.Restart(_settingsHandler.TimeTrackingSettings.PomodoroBreakTime * 60 * 1000,
                        (_settingsHandler.TimeTrackingSettings.PomodoroBreakTime * 60 * 1000) - timeDifference.TotalMilliseconds);
                }
            }
            else
            {
                // Same logic for work time. With 25 minutes set and the entry started 10 minutes
                // ago, the remaining part is 1,500,000 - 900,000 = 600,000 ms.
                if (timeDifference.TotalMinutes > _settingsHandler.TimeTrackingSettings.PomodoroTimerTime)
                {
                    ShowPomodoroNotification();
                }
                else
                {
                    PomodoroTimer?.Restart(_settingsHandler.TimeTrackingSettings.PomodoroTimerTime * 60 * 1000,
                        (_settingsHandler.TimeTrackingSettings.PomodoroTimerTime * 60 * 1000) - timeDifference.TotalMilliseconds);
                }
            }
        }

        public void StartPomodoro()
        {
            // Updating the interval before starting makes both the first and the later firings use
            // the current setting.
            PomodoroTimer.ChangeInterval(PomodoroTimerTimeMiliseconds);
            PomodoroTimer.Start(PomodoroTimerTimeMiliseconds);
        }

        public void StartPomodoroBreak()
        {
            PomodoroBreakTimer.ChangeInterval(PomodoroBreakTimerTimeMiliseconds);
            PomodoroBreakTimer.Start(PomodoroBreakTimerTimeMiliseconds);
        }

        public void StopPomodoro()
        {
            PomodoroTimer?.Stop();
        }

        public void StopPomodoroBreak()
        {
            PomodoroBreakTimer?.Stop();
        }

        public void StopPomodoroAndPomodoroBreak()
        {
            StopPomodoro();
            StopPomodoroBreak();
        }

        /// <summary>
        /// Disabling the feature or stopping tracking stops both timers. Starting tracking starts
        /// only the timer that matches the running entry's kind.
        /// </summary>
        public void HandlePomodoroTimersOnStartedChanged(bool isTimerStarted, Garlelio.Shared.Model.TimeEntry runningEntry)
        {
            if (!_settingsHandler.TimeTrackingSettings.PomodoroTimerEnabled)
            {
                StopPomodoroAndPomodoroBreak();
            }
            else
            {
                if (isTimerStarted)
                {
                    if (runningEntry.IsBreakOrPomodoroBreakEntry(_pomodoroBreakEntriesHandler))
                    {
                        StartPomodoroBreak();
                    }
                    else
                    {
                        StartPomodoro();
                    }
                }
                else
                {
                    StopPomodoroAndPomodoroBreak();
                }
            }
        }

        /// <summary>
        /// The state parameter matches the timer callback shape; the default value allows direct
        /// calls.
        /// </summary>
        private void ShowPomodoroBreakNotification(object state = null)
        {
            try
            {
                // The break-over reminder only applies while a break entry runs. It is skipped
                // when tracking is off or a non-break entry is current. A null current entry still
                // passes.
                if (!TimeTrackerViewModel.IsStarted || (TimeTrackerViewModel.CurrentTimeEntry != null && !TimeTrackerViewModel.CurrentTimeEntry.IsBreakOrPomodoroBreakEntry(_pomodoroBreakEntriesHandler)))
                    return;

                // Stopping both timers here ends further callbacks on systems that cannot show
                // toasts.
                if (!CanShowNotification)
                {
                    StopPomodoroAndPomodoroBreak();
                    return;
                }

                // The buttons carry action arguments that the toast's activation handler receives.
                new ToastContentBuilder()
                    .AddText(LocalizationStrings.PomodoroTimer, hintMaxLines: 1)
                    .AddText(LocalizationStrings.PomodoroBreakOver)
                    .AddCustomTimeStamp(DateTime.Now)
                    .AddAttributionText(TimeZoneUtil.CurrentTimeInAppTimeZone.ToString(TimeZoneUtil.TimeFormat, AppCulture.CurrentCulture))
                    .AddButton(new ToastButton()
                        .SetContent(LocalizationStrings.StartTimer)
                        .AddArgument("action", "startPomodoroTimer"))
                    .AddButton(new ToastButton()
                        .SetContent(LocalizationStrings.ContinueLast)
                        .AddArgument("action", "continueLast"))
                    .Show(toast =>
                    {
                        // Both reminder kinds share one tag, so a newer Pomodoro toast replaces
                        // the previous one instead of stacking.
                        toast.Tag = "renranix_pomodoro";
                    });

                GarlelioLogger.AddInfo("Pomodoro break notification displayed.");
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so nothing propagates out of the timer
                // callback.
                GarlelioLogger.AddError(ex);
            }
        }

        private void ShowPomodoroNotification(object state = null)
        {
            try
            {
                // Mirror of the break check: the work reminder is skipped while a break entry
                // runs.
                if (!TimeTrackerViewModel.IsStarted || (TimeTrackerViewModel.CurrentTimeEntry != null && TimeTrackerViewModel.CurrentTimeEntry.IsBreakOrPomodoroBreakEntry(_pomodoroBreakEntriesHandler)))
                    return;

                if (!CanShowNotification)
                {
                    StopPomodoroAndPomodoroBreak();
                    return;
                }

                new ToastContentBuilder()
                    .AddText(LocalizationStrings.PomodoroTimer, hintMaxLines: 1)
                    .AddText(StringUtil.GetYouHaveBeenWorkingXMinutesTranslation(
                        LocalizationStrings.YouHaveBeenWorkingForXMinutesSingular,
                        LocalizationStrings.YouHaveBeenWorkingForXMinutes,
                        _settingsHandler.TimeTrackingSettings.PomodoroTimerTime))
                    .AddCustomTimeStamp(DateTime.Now)
                    .AddAttributionText(TimeZoneUtil.CurrentTimeInAppTimeZone.ToString(TimeZoneUtil.TimeFormat, AppCulture.CurrentCulture))
                    .AddButton(new ToastButton()
                        .SetContent(LocalizationStrings.StopTimer)
                        .AddArgument("action", "stopTimer"))
                    .AddButton(new ToastButton()
                        .SetContent(LocalizationStrings.StartBreak)
                        .AddArgument("action", "startBreak"))
                    .Show(toast =>
                    {
                        toast.Tag = "renranix_pomodoro";
                    });

                GarlelioLogger.AddInfo("Pomodoro notification displayed.");
            }
            catch (Exception ex)
            {
                GarlelioLogger.AddError(ex);
            }
        }
    }
}
