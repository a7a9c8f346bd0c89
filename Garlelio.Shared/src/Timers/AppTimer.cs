using System;
using System.Threading;

namespace Garlelio.Shared.Timers;

/// <summary>
/// IAppTimer over System.Threading.Timer: the callback runs on a pool thread every interval
/// (milliseconds), or once when FireCallbackOnce is set.
/// </summary>
public class AppTimer : IAppTimer
{
    private const double MaxDueMilliseconds = uint.MaxValue - 2d;

    private readonly TimerCallback _callback;
    private readonly object _lock = new();
    private Timer _timer;
    private object _state;
    private double _interval;

    public AppTimer(TimerCallback callback, object state = null, double interval = 1000)
    {
        _callback = callback;
        _state = state;
        _interval = interval;
    }

    public bool IsRunning { get; private set; }
    public bool FireCallbackOnce { get; set; }

    public void Start(double? startAfterMilisecondsDelay = null)
    {
        lock (_lock)
        {
            _timer ??= new Timer(Tick);
            IsRunning = true;
            _timer.Change(ToDue(startAfterMilisecondsDelay ?? 0), FireCallbackOnce ? Timeout.InfiniteTimeSpan : ToDue(_interval));
        }
    }

    public void Stop()
    {
        lock (_lock)
        {
            IsRunning = false;
            _timer?.Change(Timeout.Infinite, Timeout.Infinite);
        }
    }

    public void ChangeInterval(double newInterval)
    {
        lock (_lock)
        {
            _interval = newInterval;
            if (IsRunning && !FireCallbackOnce)
                _timer.Change(ToDue(newInterval), ToDue(newInterval));
        }
    }

    public void ChangeState(object newState) => _state = newState;

    public void Restart(double newInterval, double? startAfterMilisecondsDelay = null)
    {
        Stop();
        _interval = newInterval;
        Start(startAfterMilisecondsDelay);
    }

    public void Dispose()
    {
        lock (_lock)
        {
            IsRunning = false;
            _timer?.Dispose();
            _timer = null;
        }
    }

    private void Tick(object _)
    {
        if (!IsRunning)
            return;

        if (FireCallbackOnce)
            IsRunning = false;

        _callback(_state);
    }

    private static TimeSpan ToDue(double milliseconds) =>
        TimeSpan.FromMilliseconds(Math.Clamp(milliseconds, 0, MaxDueMilliseconds));
}
