using System.Windows.Threading;

namespace RenraNix.DispatcherWrapper;

/// <summary>
/// Runs callbacks on the dispatcher that owns a given DispatcherObject.
/// </summary>
public interface IDispatcherWrapper
{
    /// <summary>
    /// Runs the callback on the object's dispatcher and waits for it.
    /// </summary>
    void Invoke(DispatcherObject dispatcherObject, Action callback, DispatcherCallData data = null);

    /// <summary>
    /// Runs the callback on the object's dispatcher and returns its result.
    /// </summary>
    TResult Invoke<TResult>(DispatcherObject dispatcherObject, Func<TResult> callback, DispatcherCallData data = null);

    /// <summary>
    /// Queues the callback on the object's dispatcher.
    /// </summary>
    Task InvokeAsync(DispatcherObject dispatcherObject, Action callback, DispatcherCallData data = null);

    /// <summary>
    /// Runs the asynchronous callback on the object's dispatcher until it completes.
    /// </summary>
    Task InvokeAsync(DispatcherObject dispatcherObject, Func<Task> callback, DispatcherCallData data = null);

    /// <summary>
    /// Runs the asynchronous callback on the object's dispatcher and returns its result.
    /// </summary>
    Task<TResult> InvokeAsync<TResult>(DispatcherObject dispatcherObject, Func<Task<TResult>> callback, DispatcherCallData data = null);
}
