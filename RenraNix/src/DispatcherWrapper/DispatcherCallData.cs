/*
 * Immutable options for a dispatcher call: a DispatcherPriority, a ForceDispatcherInvoke flag and
 * a CancellationToken. Three shared presets cover common combinations. Every property is get-only,
 * so one preset instance can be reused across calls.
 */
using System.Threading;
using System.Windows.Threading;

namespace RenraNix.DispatcherWrapper;

public class DispatcherCallData
{
    public DispatcherCallData(bool forceDispatcherInvoke = false, DispatcherPriority priority = DispatcherPriority.Normal,
        CancellationToken cancellationToken = default)
    {
        Priority = priority;
        ForceDispatcherInvoke = forceDispatcherInvoke;
        CancellationToken = cancellationToken;
    }

    public DispatcherPriority Priority { get; }
    public bool ForceDispatcherInvoke { get; }
    public CancellationToken CancellationToken { get; }
    
    /// <summary>
    /// Normal priority with no forcing. The default CancellationToken can never be cancelled.
    /// </summary>
    public static readonly DispatcherCallData DefaultDispatcherCallData = new();
    public static readonly DispatcherCallData DefaultForceInvokeDispatcherCallData = new(forceDispatcherInvoke: true);
    public static readonly DispatcherCallData ApplicationIdleForceInvokeDispatcherData = new(
        forceDispatcherInvoke: true,
        priority: DispatcherPriority.ApplicationIdle
    );
}
