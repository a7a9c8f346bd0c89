/*
 * Runs the auto tracker on a daily schedule using three timers: one fires around midnight, one
 * starts tracking and one stops it. The constructor arms only the midnight timer. Each midnight
 * callback re-reads the schedule, re-arms the start and stop timers for the current day, and arms
 * itself for the next midnight. When the start or stop timer fires, the schedule is validated
 * again before tracking is started or stopped through the view models.
 */
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Timers;
using RenraNix.Handlers.Interfaces;
using RenraNix.ViewModels.Interfaces;
using System;
using System.Threading.Tasks;

namespace RenraNix.Handlers
{
    public class AutoLoggingHandler : IAutoLoggingHandler, ITimeTrackerViewModelAware
    {
        private readonly AppTimer _midnightTimer;
        private readonly AppTimer _startAutoLoggingTimer;
        private readonly AppTimer _stopAutoLoggingTimer;
        private readonly ISettingsHandler _settingsHandler;

        /// <summary>
        /// A null value means no auto tracker exists yet, so the start callback creates one through
        /// TimeTrackerViewModel instead of starting this one.
        /// </summary>
        public IAutoTrackerViewModel AutoTrackerViewModel { get; set; }
        public ITimeTrackerViewModel TimeTrackerViewModel { get; set; }

        public AutoLoggingHandler(ISettingsHandler settingsHandler)
        {
            _settingsHandler = settingsHandler;

            _midnightTimer = new AppTimer(MidnightTimerCallback, null, 1) { FireCallbackOnce = true };
            _startAutoLoggingTimer = new AppTimer(StartAutoLoggingTimerCallback, null, 1) { FireCallbackOnce = true };
            _stopAutoLoggingTimer = new AppTimer(StopAutoLoggingTimerCallback, null, 1) { FireCallbackOnce = true };

            // Only this timer is armed here, so the start and stop timers stay idle until
            // TryScheduleAutoLoggingTimers is called.
            _midnightTimer.Start(DateTimeUtil.CalculateMillisecondsUntilMidnight(DateTime.Now));
        }

        public bool TryScheduleAutoLoggingTimers()
        {
            var scheduleData = _settingsHandler.AutoTrackerSettings?.GetAutoLoggingScheduleData();

            ScheduleDataHelper.CanScheduleStartStopTime(scheduleData, DateTime.Now, out var canScheduleStart, out var canScheduleStop);

            // Both timers are cleared before the early return, so a schedule that can no longer
            // run leaves no stale start or stop pending.
            StopAutoLoggingTimers();

            if (!canScheduleStart && !canScheduleStop)
            {
                return false;
            }

            if (canScheduleStop)
            {
                TryScheduleStopAutoLoggingTimer();
            }

            if (canScheduleStart)
            {
                TryScheduleStartAutoLoggingTimer();
            }

            return true;
        }

        public void StopAutoLoggingTimers()
        {
            _startAutoLoggingTimer?.Stop();
            _stopAutoLoggingTimer?.Stop();
        }

        private bool TryScheduleStartAutoLoggingTimer()
        {
            var settings = _settingsHandler.AutoTrackerSettings;
            _startAutoLoggingTimer?.Stop();
            // Only the time of day is compared. For example, a start of 09:00 at 08:30 gives 30
            // minutes, or 1,800,000 ms; a start of 08:00 gives a negative span, so nothing is
            // armed until a later reschedule.
            var dueTime = settings.StartAutotrackerAt.TimeOfDay - DateTime.Now.TimeOfDay;
            if (dueTime > TimeSpan.Zero)
            {
                _startAutoLoggingTimer?.Start(dueTime.TotalMilliseconds);
                return true;
            }

            return false;
        }

        private bool TryScheduleStopAutoLoggingTimer()
        {
            var settings = _settingsHandler.AutoTrackerSettings;
            _stopAutoLoggingTimer?.Stop();
            var dueTime = settings.StopAutotrackerAt.TimeOfDay - DateTime.Now.TimeOfDay;
            if (dueTime > TimeSpan.Zero)
            {
                _stopAutoLoggingTimer?.Start(dueTime.TotalMilliseconds);
                return true;
            }

            return false;
        }

        private void StartAutoLoggingTimerCallback(object state)
        {
            // Validation uses the settings as they are at firing time, so a schedule changed or
            // invalidated after arming does nothing.
            var result = ScheduleDataHelper.ValidateScheduleData(_settingsHandler.AutoTrackerSettings.GetAutoLoggingScheduleData(), DateTime.Now);
            if (!result.IsValid)
            {
                return;
            }

            if (AutoTrackerViewModel == null)
            {
                TimeTrackerViewModel.CreateAndStartAutoTracker();
            }
            else if (!AutoTrackerViewModel.IsStarted)
            {
                AutoTrackerViewModel.StartTracking();
            }
        }

        private void StopAutoLoggingTimerCallback(object state)
        {
            var result = ScheduleDataHelper.ValidateScheduleData(_settingsHandler.AutoTrackerSettings.GetAutoLoggingScheduleData(), DateTime.Now);
            if (!result.IsValid)
            {
                return;
            }

            if (AutoTrackerViewModel != null && AutoTrackerViewModel.IsStarted)
            {
                // Stops only a tracker that is running; if no auto tracker exists, this firing has
                // no effect.
                AutoTrackerViewModel.StopTracking(false);
            }
        }

        private async void MidnightTimerCallback(object state)
        {
            // After the two-second wait, DateTime.Now is read after the midnight this timer
            // targeted, and both rescheduling and the next countdown are based on that time.
            await Task.Delay(2000);
            TryScheduleAutoLoggingTimers();
            _midnightTimer.Restart(1, DateTimeUtil.CalculateMillisecondsUntilMidnight(DateTime.Now));
        }
    }
}
