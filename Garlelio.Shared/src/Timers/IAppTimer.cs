/*
 * Disposable timer contract. It can start with an optional delay, stop, change its interval or
 * state, and restart, and FireCallbackOnce switches it to a single firing.
 */
using System;

namespace Garlelio.Shared.Timers;

public interface IAppTimer : IDisposable
{
    #region Fields

    bool IsRunning { get; }
    bool FireCallbackOnce { get; set; }

    #endregion

    #region Methods

    /// <summary>
    /// The delay is in milliseconds and nullable, so leaving it null requests no explicit delay.
    /// </summary>
    void Start(double? startAfterMilisecondsDelay = null);
    void Stop();
    void ChangeInterval(double newInterval);
    void ChangeState(object newState);
    /// <summary>
    /// Combines the new interval with an optional start delay in one call.
    /// </summary>
    void Restart(double newInterval, double? startAfterMilisecondsDelay = null);

    #endregion
}
