/*
 * Base for a periodic reminder. A timer made in the constructor calls CheckRemindersAsync on each
 * tick when CanCheckReminder allows it. The check uses the enabled weekdays and a time window from
 * the settings to decide whether to remind. It then measures idle time, first since the end of the
 * most recent tracked entry, or else since the user's start of day. Subclasses supply the
 * settings, user, entries, the tick gate, and the toast.
 */
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Model;
using Garlelio.Shared.Timers;
using Microsoft.Extensions.Logging;

namespace Garlelio.Shared.Services.Reminder;

public abstract class ReminderServiceBase : IReminderService
{
    protected readonly IAppTimer ReminderTimer;

    public bool ReminderTimerIsRunning => ReminderTimer.IsRunning;

    /// <summary>
    /// Minutes from the settings as milliseconds, for example 5 gives 300000. It falls back to
    /// 60000 when there are no settings. Each read calls GetGarlelioSettings again.
    /// </summary>
    protected int CurrentReminderMilliseconds
    {
        get
        {
            var settings = GetGarlelioSettings();

            return settings != null ? (settings.RemindMeEveryXMinutes * 60000) : 60000;
        }
    }

    protected ReminderServiceBase()
    {
        // This runs during base construction, before derived constructor bodies, so
        // GetGarlelioSettings overrides must work before derived fields are set.
        ReminderTimer = new AppTimer(async state =>
        {
            if (CanCheckReminder())
            {
                await CheckRemindersAsync();
            }
        }, null, CurrentReminderMilliseconds);
    }

    protected virtual bool CanStartReminderService()
    {
        return Environment.OSVersion.Version.Major >= 10;
    }

    /// <summary>
    /// ReminderCurrentInterval is recomputed from the settings, not taken from newInterval, so the
    /// two agree only when the caller passes the settings value.
    /// </summary>
    public void RestartReminderTimer(int newInterval)
    {
        ReminderTimer.Stop();
        ReminderTimer.ChangeInterval(newInterval);
        ReminderTimer.Start(newInterval);

        ReminderCurrentInterval = CurrentReminderMilliseconds;
    }

    public void StartReminderTimer()
    {
        // Does nothing when the OS check fails or the timer is already running, so repeated calls
        // do not restart it.
        if (!CanStartReminderService() || ReminderTimerIsRunning)
        {
            return;
        }

        ReminderTimer.ChangeInterval(CurrentReminderMilliseconds);
        ReminderTimer.Start(CurrentReminderMilliseconds);

        ReminderCurrentInterval = CurrentReminderMilliseconds;
    }

    public void StopReminderTimer()
    {
        ReminderTimer?.Stop();
    }

    public int ReminderCurrentInterval { get; set; }

    protected async Task CheckRemindersAsync()
    {
        var settings = GetGarlelioSettings();
        if (settings == null || !settings.IsReminderOn)
        {
            return;
        }

        // User and entries are fetched before the weekday check, so this also happens on days with
        // reminders switched off.
        var user = await GetUserAsync();
        var timeEntriesBulk = await GetTimeEntriesBulkAsync();

        var daysDictionary = new Dictionary<DayOfWeek, bool>
        {
            { DayOfWeek.Monday, settings.RemindMeOnMonday },
            { DayOfWeek.Tuesday, settings.RemindMeOnTuesday },
            { DayOfWeek.Wednesday, settings.RemindMeOnWednesday },
            { DayOfWeek.Thursday, settings.RemindMeOnThursday },
            { DayOfWeek.Friday, settings.RemindMeOnFriday },
            { DayOfWeek.Saturday, settings.RemindMeOnSaturday },
            { DayOfWeek.Sunday, settings.RemindMeOnSunday }
        };
        // Today's flag must be on, even for the early-morning part of a window that began
        // yesterday.
        if (!daysDictionary[DateTime.Today.DayOfWeek])
        {
            return;
        }

        // A start later than the stop means the window crosses midnight. For example, 22:00 to
        // 06:00 reminds at 23:00 and, if yesterday is also enabled, at 05:00. The normal branch
        // includes both ends, so a 09:00 to 17:00 window reminds at 09:00 and at 17:00.
        if (settings.StartRemindingMeAt.TimeOfDay > settings.StopRemindingMeAt.TimeOfDay)
        {
            if (daysDictionary[DateTime.Today.AddDays(-1).DayOfWeek])
            {
                if (settings.StopRemindingMeAt.TimeOfDay > DateTime.Now.TimeOfDay)
                {
                    CalculateReminder(user, timeEntriesBulk, settings);
                }
                else if (settings.StartRemindingMeAt.TimeOfDay < DateTime.Now.TimeOfDay)
                {
                    CalculateReminder(user, timeEntriesBulk, settings);
                }
            }
            else if (settings.StartRemindingMeAt.TimeOfDay < DateTime.Now.TimeOfDay)
            {
                CalculateReminder(user, timeEntriesBulk, settings);
            }
        }
        else if ((settings.StartRemindingMeAt.TimeOfDay <= DateTime.Now.TimeOfDay)
                 && (settings.StopRemindingMeAt.TimeOfDay >= DateTime.Now.TimeOfDay))
        {
            CalculateReminder(user, timeEntriesBulk, settings);
        }
    }

    /// <summary>
    /// The start-of-day check is a fallback, used only when the last-entry check reports it could
    /// not decide.
    /// </summary>
    private void CalculateReminder(User user, TimeEntriesBulk timeEntriesBulk, GarlelioSettings settings)
    {
        if (!CalculateTimeFromLastTrackedEntry(timeEntriesBulk, settings))
        {
            CalculateTimeFromDayStartOption(user, settings);
        }
    }

    private void CalculateTimeFromDayStartOption(User user, GarlelioSettings settings)
    {
        // Returns silently when no start of day is set or it is not a valid TimeSpan such as
        // "09:00".
        if (string.IsNullOrEmpty(user.settings.myStartOfDay) || !TimeSpan.TryParse(user.settings.myStartOfDay, out var mySartOfDayTime))
        {
            return;
        }

        var timeToSubtract = DateTime.Today.Add(mySartOfDayTime) - DateTime.Now;

        if (!int.TryParse(settings.RemindMeEveryXMinutes.ToString(), out int interval))
        {
            GarlelioLogger.AddToLog(
                $"CalculateTimeFromDayStartOption - cannot parse reminder interval {settings.RemindMeEveryXMinutes}",
                LogLevel.Error);
            return;
        }

        try
        {
            // Uses the absolute gap, so times before the start of day also count. For example, a
            // start of 09:00, now 09:40 and an interval of 30 give 40 > 30, which shows the toast.
            if (Math.Abs(timeToSubtract.TotalMinutes) > interval)
            {
                ShowToastNotification(interval);
            }
        }
        catch (Exception ex)
        {
            GarlelioLogger.AddToLog(ex, LogLevel.Error, "");
        }
    }

    /// <summary>
    /// Returns true when it has dealt with the case, so no fallback happens, including while a
    /// timer is running. It returns false when there is no usable entry, or the last one did not
    /// end today.
    /// </summary>
    private bool CalculateTimeFromLastTrackedEntry(TimeEntriesBulk timeEntriesBulk, GarlelioSettings settings)
    {
        if (timeEntriesBulk.timeEntriesList != null && timeEntriesBulk.timeEntriesList.Count == 0)
        {
            return false;
        }

        // The first list item is treated as the most recent entry. A null list gives null here,
        // and the check below returns false.
        var lastEntry = timeEntriesBulk.timeEntriesList?[0];
        if (lastEntry?.timeInterval != null && !lastEntry.timeInterval.end.HasValue)
        {
            return true; //timer is running
        }

        if (lastEntry?.timeInterval == null)
        {
            return false;
        }

        var timeOfLastEntry = lastEntry.timeInterval.end.Value.ToLocalTime();
        if (timeOfLastEntry.Date != DateTime.Now.Date)
        {
            //last task isn't today
            return false;
        }

        var timeToSubtract = timeOfLastEntry - DateTime.Now;

        if (!int.TryParse(settings.RemindMeEveryXMinutes.ToString(), out int interval))
        {
            GarlelioLogger.AddToLog(
                $"CalculateTimeFromLastTrackedEntry Reminder service error - cannot parse reminder interval {settings.RemindMeEveryXMinutes}",
                LogLevel.Error);
            return true;
        }

        try
        {
            // Minutes are rounded up. For example, an entry ended at 10:00, now is 10:29:30 and
            // the interval is 30, so 29.5 becomes 30, which is >= 30 and shows the toast.
            if (Math.Ceiling(Math.Abs(timeToSubtract.TotalMinutes)) >= interval)
            {
                ShowToastNotification(interval);
            }
        }
        catch (Exception)
        {
            // A failing toast is swallowed and still counts as handled, so the start-of-day
            // fallback does not run.
            return true;
        }

        return true;
    }

    protected abstract bool CanCheckReminder();
    protected abstract GarlelioSettings GetGarlelioSettings();
    protected abstract Task<TimeEntriesBulk> GetTimeEntriesBulkAsync();
    protected abstract Task<User> GetUserAsync();
    /// <summary>
    /// Receives the configured interval in minutes, not the actual idle time measured.
    /// </summary>
    protected abstract void ShowToastNotification(int minutesPassed);
}
