/*
 * Runs callbacks on the thread that owns a given DispatcherObject. For a null callback, every
 * overload returns early with nothing, a default value or a completed task. Otherwise it falls
 * back to the default call data and then takes one of two paths. It runs the callback inline when
 * the caller already has access and ForceDispatcherInvoke is off, or else it marshals the callback
 * through the object's Dispatcher with the data's priority and cancellation token. The synchronous
 * overloads block until the callback has run, and the async ones return tasks that finish when the
 * callback does.
 */
using System.Windows.Threading;

namespace RenraNix.DispatcherWrapper
{
    public class DispatcherWrapper : IDispatcherWrapper
    {
        #region Methods

        #region Public

        /// <summary>
        ///     <inheritdoc />
        /// </summary>
        public void Invoke(DispatcherObject dispatcherObject, Action callback, DispatcherCallData data = null)
        {
            // The null check comes before the dispatcher lookup, so a null callback with a null
            // object returns quietly instead of throwing.
            if (callback == null)
            {
                return;
            }

            data ??= DispatcherCallData.DefaultDispatcherCallData;
            var dispatcher = GetDispatcherOrThrow(dispatcherObject);

            // CheckAccess is true only on the dispatcher's own thread, where the callback can run
            // directly without being queued.
            if (!data.ForceDispatcherInvoke && dispatcher.CheckAccess())
            {
                callback?.Invoke();
                return;
            }

            // Blocks the calling thread until the callback has run on the dispatcher thread, and
            // rethrows the callback's exception here.
            dispatcher.Invoke(callback, data.Priority, data.CancellationToken);
        }

        /// <summary>
        ///     <inheritdoc />
        /// </summary>
        public TResult Invoke<TResult>(DispatcherObject dispatcherObject, Func<TResult> callback, DispatcherCallData data = null)
        {
            if (callback == null)
            {
                return default;
            }

            data ??= DispatcherCallData.DefaultDispatcherCallData;
            var dispatcher = GetDispatcherOrThrow(dispatcherObject);

            if (!data.ForceDispatcherInvoke && dispatcher.CheckAccess())
            {
                return callback();
            }

            return dispatcher.Invoke(callback, data.Priority, data.CancellationToken);
        }

        /// <summary>
        ///     <inheritdoc />
        /// </summary>
        public Task InvokeAsync(DispatcherObject dispatcherObject, Action callback, DispatcherCallData data = null)
        {
            if (callback == null)
            {
                return Task.CompletedTask;
            }
            
            data ??= DispatcherCallData.DefaultDispatcherCallData;
            var dispatcher = GetDispatcherOrThrow(dispatcherObject);

            if (!data.ForceDispatcherInvoke && dispatcher.CheckAccess())
            {
                // On the inline path, an exception from the callback escapes synchronously from
                // this call instead of faulting the returned task.
                callback?.Invoke();
                return Task.CompletedTask;
            }

            var delegateOperation = dispatcher.InvokeAsync(callback, data.Priority, data.CancellationToken);
            return delegateOperation.Task;
        }

        /// <summary>
        ///     <inheritdoc />
        /// </summary>
        public async Task InvokeAsync(DispatcherObject dispatcherObject, Func<Task> callback, DispatcherCallData data = null)
        {
            if (callback == null)
            {
                return;
            }

            data ??= DispatcherCallData.DefaultDispatcherCallData;
            var dispatcher = GetDispatcherOrThrow(dispatcherObject);

            if (!data.ForceDispatcherInvoke && dispatcher.CheckAccess())
            {
                await callback();
                return;
            }

            // Awaiting the dispatcher operation below only covers the callback up to its first
            // incomplete await. This source therefore carries the callback's full completion, or
            // its exception, back to the caller.
            var taskCompletion = new TaskCompletionSource();
            await dispatcher.InvokeAsync(
                async () =>
                {
                    try
                    {
                        await callback();
                        taskCompletion.TrySetResult();
                    }
                    catch (Exception exc)
                    {
                        taskCompletion.TrySetException(exc);
                    }
                },
                data.Priority,
                data.CancellationToken);
            // Finishes once the callback's own task completes, and rethrows any exception that was
            // recorded.
            await taskCompletion.Task;
        }

        /// <summary>
        ///     <inheritdoc />
        /// </summary>
        public async Task<TResult> InvokeAsync<TResult>(
            DispatcherObject dispatcherObject,
            Func<Task<TResult>> callback,
            DispatcherCallData data = null)
        {
            if (callback == null)
            {
                return default;
            }

            data ??= DispatcherCallData.DefaultDispatcherCallData;
            var dispatcher = GetDispatcherOrThrow(dispatcherObject);

            if (!data.ForceDispatcherInvoke && dispatcher.CheckAccess())
            {
                return await callback();
            }

            // Uses the same pattern as the Func<Task> overload, with the callback's result passed
            // through the source.
            var taskCompletion = new TaskCompletionSource<TResult>();
            await dispatcher.InvokeAsync(
                async () =>
                {
                    try
                    {
                        var result = await callback();
                        taskCompletion.TrySetResult(result);
                    }
                    catch (Exception exc)
                    {
                        taskCompletion.TrySetException(exc);
                    }
                },
                data.Priority,
                data.CancellationToken);
            return await taskCompletion.Task;
        }

        #endregion Public

        #region Private

        /// <summary>
        /// Throws InvalidOperationException when the object is null or has no Dispatcher.
        /// </summary>
        private static Dispatcher GetDispatcherOrThrow(DispatcherObject dispatcherObject)
        {
            var dispatcherObjectDispatcher = dispatcherObject?.Dispatcher;

            if (dispatcherObjectDispatcher == null)
            {
                throw new InvalidOperationException("No dispatcher is available.");
            }

            return dispatcherObjectDispatcher;
        }

        #endregion Private

        #endregion Methods
    }
}
