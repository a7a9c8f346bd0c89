/*
 * Reminder timer contract with an adjustable interval and start, stop and restart controls.
 */
namespace Garlelio.Shared.Services.Interfaces;

public interface IReminderService
{
    #region Fields

    int ReminderCurrentInterval { get; set; }
    bool ReminderTimerIsRunning { get; }

    #endregion

    #region Methods

    /// <summary>
    /// Takes the new interval directly, rather than relying on a prior set of
    /// ReminderCurrentInterval.
    /// </summary>
    void RestartReminderTimer(int newInterval);
    void StartReminderTimer();
    void StopReminderTimer();

    #endregion
}
