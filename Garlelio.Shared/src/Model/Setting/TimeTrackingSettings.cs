/*
 * Holds per-user time tracking preferences: auto-stop triggers, a reminder schedule with per-day
 * flags, pomodoro lengths and idle detection. The four interval properties store whatever is
 * written and apply bounds only when read.
 */
using Garlelio.Shared.Model.Base;

// ReSharper disable once CheckNamespace

namespace Garlelio.Shared.Model.Setting;

public class TimeTrackingSettings : BaseModel
{
    /// <summary>
    /// These fields start at 0 and are never checked on write. Only the getters below limit them to
    /// 1 through 9999, so a new instance reads 1 for each.
    /// </summary>
    private int _pomodoroBreakTime;
    private int _pomodoroTimerTime;
    private int _remindMeEveryXMinutes;
    private int _idleDetectionMinimum;

    public string UserId { get; set; }

    public bool StartTimerWhenAppStarts { get; set; }

    public bool AutoStopTimerLock { get; set; }
    public bool AutoStopTimerSleep { get; set; }
    public bool AutoStopTimerShutDown { get; set; }

    public bool IsReminderOn { get; set; }

    public int RemindMeEveryXMinutes
    {
        // Zero or a negative number reads as 1, so -5 gives 1, and 12000 reads as 9999. The stored
        // value stays raw, so writing 0 and then reading returns 1.
        get => Math.Clamp(_remindMeEveryXMinutes, 1, 9999);
        set => _remindMeEveryXMinutes = value;
    }

    public DateTime StartRemindingMeAt { get; set; }
    public DateTime StopRemindingMeAt { get; set; }

    public bool RemindMeOnFriday { get; set; }
    public bool RemindMeOnMonday { get; set; }
    public bool RemindMeOnSaturday { get; set; }
    public bool RemindMeOnSunday { get; set; }
    public bool RemindMeOnThursday { get; set; }
    public bool RemindMeOnTuesday { get; set; }
    public bool RemindMeOnWednesday { get; set; }
    public bool ShutDownReminderServiceForUpdate { get; set; }

    public int PomodoroBreakTime
    {
        get => Math.Clamp(_pomodoroBreakTime, 1, 9999);
        set => _pomodoroBreakTime = value;
    }

    public bool PomodoroTimerEnabled { get; set; }

    public int PomodoroTimerTime
    {
        get => Math.Clamp(_pomodoroTimerTime, 1, 9999);
        set => _pomodoroTimerTime = value;
    }

    public bool IdleDetectionEnabled { get; set; }

    public int IdleDetectionMinimum
    {
        get => Math.Clamp(_idleDetectionMinimum, 1, 9999);
        set => _idleDetectionMinimum = value;
    }
}
