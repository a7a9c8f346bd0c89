namespace Garlelio.Shared.Services.Reminder;

/// <summary>
/// Contract for the reminder timer. Intervals are in milliseconds, and RestartReminderTimer sets a
/// new interval, whereas StartReminderTimer reuses ReminderCurrentInterval.
/// </summary>
public interface IReminderService
{
    /// <summary>
    /// Current reminder's timer interval in milliseconds.
    /// </summary>
    int ReminderCurrentInterval { get; set; }
        
    /// <summary>
    /// Whether reminder's timer is running.
    /// </summary>
    bool ReminderTimerIsRunning { get; }

    /// <summary>
    /// Restarts the reminder timer with a new interval.
    /// </summary>
    /// <param name="newInterval">New timer interval in milliseconds.</param>
    void RestartReminderTimer(int newInterval);

    /// <summary>
    /// Starts the reminder timer with the current interval.
    /// </summary>
    void StartReminderTimer();

    /// <summary>
    /// Stops the reminder timer.
    /// </summary>
    void StopReminderTimer();
}
