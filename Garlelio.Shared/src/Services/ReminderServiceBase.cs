/*
 * Periodically decides whether to show a time-tracking reminder, and leaves the pre-check and the
 * notification display to subclasses. The constructor builds a timer whose callback awaits
 * CanCheckReminderAsync and then runs CheckRemindersAsync. Start, restart and stop drive that one
 * timer; start and restart do nothing when the OS major version is below 10. A check goes ahead
 * only when reminders are on and the current time falls inside the reminder schedule. It judges
 * first from the first time entry in the list, and falls back to the user's start of day when that
 * entry gives no answer.
 */
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Logger;
using Garlelio.Shared.Model;
using Garlelio.Shared.Model.Setting;
using Garlelio.Shared.Services.Interfaces;
using Garlelio.Shared.Timers;

namespace Garlelio.Shared.Services;

public abstract class ReminderServiceBase : IReminderService
{
    protected readonly IAppTimer _reminderTimer;

    protected readonly ISettingsHandler _settingsHandler;
    protected readonly ILocalDataHandler _localDataHandler;

    protected ReminderServiceBase(
        ISettingsHandler settingsHandler,
        ILocalDataHandler localDataHandler)
    {
        _settingsHandler = settingsHandler;
        _localDataHandler = localDataHandler;
        // The initial period comes from the settings at construction time, so later setting
        // changes only take effect through StartReminderTimer or RestartReminderTimer.
        _reminderTimer = new AppTimer(async _ =>
        {
            if (await CanCheckReminderAsync())
                await CheckRemindersAsync();
        }, null, CurrentReminderMilliseconds);
    }

    public bool ReminderTimerIsRunning => _reminderTimer.IsRunning;

    /// <summary>
    /// Written after each start or restart; it holds the setting-derived period, not the value
    /// passed to RestartReminderTimer.
    /// </summary>
    public int ReminderCurrentInterval { get; set; }

    /// <summary>
    /// Minutes converted to milliseconds, for example 15 gives 900000; with no settings object it
    /// falls back to 1 minute, which is 60000.
    /// </summary>
    protected int CurrentReminderMilliseconds =>
     (_settingsHandler.TimeTrackingSettings?.RemindMeEveryXMinutes ?? 1) * 60000;

    protected abstract Task<bool> CanCheckReminderAsync();

    protected virtual bool CanStartReminderService()
    {
        var os = Environment.OSVersion;
        return os.Version.Major >= 10;
    }

    protected virtual Task<TimeEntriesBulk> GetTimeEntriesBulkAsync() =>
        Task.FromResult(_localDataHandler.DataContainer.Data);

    protected virtual Task<User> GetUserAsync() =>
        Task.FromResult(_localDataHandler.DataContainer.User);

    /// <summary>
    /// Stops before changing the interval so the timer restarts cleanly with the new period, and
    /// does so even when the timer is not running.
    /// </summary>
    public void RestartReminderTimer(int newInterval)
    {
        if (!CanStartReminderService())
            return;

        _reminderTimer.Stop();
        _reminderTimer.ChangeInterval(newInterval);
        _reminderTimer.Start(newInterval);

        ReminderCurrentInterval = CurrentReminderMilliseconds;
    }

    public void StartReminderTimer()
    {
        // Skipping a running timer keeps repeated calls from resetting its countdown.
        if (!CanStartReminderService() || ReminderTimerIsRunning)
            return;

        _reminderTimer.ChangeInterval(CurrentReminderMilliseconds);
        _reminderTimer.Start(CurrentReminderMilliseconds);

        ReminderCurrentInterval = CurrentReminderMilliseconds;
    }

    /// <summary>
    /// The null-conditional call makes stopping harmless even if the timer was never created.
    /// </summary>
    public void StopReminderTimer() => _reminderTimer?.Stop();

    protected async Task CheckRemindersAsync()
    {
        var settings = _settingsHandler.TimeTrackingSettings;

        if (settings == null || !settings.IsReminderOn)
            return;

        var user = await GetUserAsync();
        var timeEntriesBulk = await GetTimeEntriesBulkAsync();
        // User and entries are loaded before the schedule test, and the test uses local time.
        if (ScheduleDataHelper.IsWithinScheduledTime(settings!.GetReminderScheduleData(), DateTime.Now))
            CalculateReminder(user, timeEntriesBulk, settings);
    }

    private void CalculateReminder(User user, TimeEntriesBulk timeEntriesBulk,
        TimeTrackingSettings settings)
    {
        // The day-start rule runs only when the entry-based check returns false, meaning it had no
        // usable entry.
        if (!CalculateTimeFromLastTrackedEntry(timeEntriesBulk, settings))
            CalculateTimeFromDayStartOption(user, settings);
    }

    /// <summary>
    /// Calculates time to reminders from current user time of day start (in user Settings)
    /// </summary>
    private void CalculateTimeFromDayStartOption(User user, TimeTrackingSettings settings)
    {
        // A missing or unparsable start-of-day string means no reminder can be computed, so
        // nothing is shown.
        if (string.IsNullOrEmpty(user?.settings?.myStartOfDay)
            || !TimeSpan.TryParse(user?.settings?.myStartOfDay, out var startOfDay))
            return;

        var timeSpan = DateTime.Today.Add(startOfDay);

        var minutesDifference = timeSpan - DateTime.Now;
        if (!int.TryParse(settings.RemindMeEveryXMinutes.ToString(), out var remID))
        {
            GarlelioLogger.AddError(message: $"CalculateTimeFromDayStartOption - cannot parse reminder interval {settings.RemindMeEveryXMinutes}");
            return;
        }
        try
        {
            // The absolute difference means times before the start of day count too: with start
            // 09:00 and a 15-minute interval, both 09:40 and 08:00 give more than 15 minutes and
            // fire.
            if (Math.Abs(minutesDifference.TotalMinutes) > remID)
                ShowToastNotification(remID);
        }
        catch (Exception ex)
        {
            GarlelioLogger.AddError(ex);
        }
    }

    /// <summary>
    /// Calculates time to reminders from last tracked entry
    /// </summary>
    private bool CalculateTimeFromLastTrackedEntry(TimeEntriesBulk timeEntriesBulk,
        TimeTrackingSettings settings)
    {
        // A null or empty list leaves the decision to the day-start rule.
        if (timeEntriesBulk.timeEntriesList == null || timeEntriesBulk.timeEntriesList.Count == 0)
            return false;
        // Only the first element of the list is examined.
        var entry = timeEntriesBulk.timeEntriesList?[0];
        // An entry with no end is still running, so true is returned to suppress both the reminder
        // and the day-start fallback.
        if (entry?.timeInterval != null && !entry.timeInterval.end.HasValue)
            return true;
        // An entry with no time interval at all gives no answer, so control falls back to the
        // day-start rule.
        if (entry?.timeInterval?.end == null)
            return false;
        var endTime = entry.timeInterval.end.Value.ToLocalTime();
        // An entry that ended on another local day also falls back to the day-start rule.
        if (endTime.Date != DateTime.Now.Date)
            return false;
        var timeSpan = endTime - DateTime.Now;

        if (!int.TryParse(settings.RemindMeEveryXMinutes.ToString(), out var remID))
        {
            GarlelioLogger.AddError(message: $"CalculateTimeFromLastTrackedEntry Reminder service error - cannot parse reminder interval {settings.RemindMeEveryXMinutes}");
            return true;
        }

        try
        {
            // Rounding up counts partial minutes: an end at 10:00 checked at 10:14:30 gives 14.5,
            // rounded to 15, which meets a 15-minute interval.
            if (Math.Ceiling(Math.Abs(timeSpan.TotalMinutes)) >= remID)
                ShowToastNotification(remID);
        }
        catch (Exception)
        {
            // Any failure still counts as handled, so the day-start rule is not tried afterwards.
            return true;
        }

        return true;
    }

    protected abstract void ShowToastNotification(int minutesPassed);
}
