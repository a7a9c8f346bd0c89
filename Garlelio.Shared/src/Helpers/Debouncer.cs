/*
 * Delays an async action and runs it only if no newer call arrives within the delay, so only the
 * last call of a burst reaches the action; exceptions the action throws are logged.
 */
using Garlelio.Shared.Logger;
namespace Garlelio.Shared.Helpers;

public sealed class Debouncer
{
    private CancellationTokenSource? _cts;
    private readonly TimeSpan _delay;

    public Debouncer(TimeSpan delay)
    {
        _delay = delay;
    }

    public void Run(Func<Task> action)
    {
        var cts = new CancellationTokenSource();
        // Swaps in the new source and cancels the one it replaces, which ends that call's pending
        // delay.
        Interlocked.Exchange(ref _cts, cts)?.Cancel();

        _ = RunAsync(action, cts.Token);
    }

    private async Task RunAsync(Func<Task> action, CancellationToken token)
    {
        try
        {
            await Task.Delay(_delay, token);
        }
        catch (OperationCanceledException)
        {
            return;
        }

        try
        {
            await action();
        }
        catch (Exception ex)
        {
            GarlelioLogger.AddError(ex);
        }
    }
}
