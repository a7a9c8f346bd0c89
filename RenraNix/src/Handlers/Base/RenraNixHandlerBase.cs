/*
 * Gives handlers a shared wrapper that runs an async action and turns any failure into a logged
 * error plus a fallback result, letting only HttpWrapperException escape. HttpErrorResponseHandler
 * throws that exception after scheduling its UI reaction, so it passes through these wrappers and
 * aborts the caller.
 */
using System;
using System.Threading.Tasks;
using Garlelio.Shared.Exceptions;
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Logger;

namespace RenraNix.Handlers.Base;

public abstract class RenraNixHandlerBase
{
    protected RenraNixHandlerBase(IUserHandler userHandler)
    {
        UserHandler = userHandler;
    }

    protected IUserHandler UserHandler { get; }
        
    /// <summary>
    /// Exceptions thrown by the action, synchronously or inside the returned task, are caught.
    /// </summary>
    protected static async Task<TResult> PerformHandlerActionWithResultAsync<TResult>(Func<Task<TResult>> action,
        TResult defaultResult = default)
    {
        try
        {
            // A null action yields default(TResult), not the supplied defaultResult.
            return action == null ? default(TResult) : await action();
        }
        catch (Exception e)
        {
            if (e is HttpWrapperException)
            {
                // This exception is rethrown unchanged; every other exception is logged and
                // swallowed.
                throw;
            }
                
            GarlelioLogger.AddError(e);
            return defaultResult;
        }
    }

    protected static async Task PerformHandlerActionWithoutResultAsync(Func<Task> action)
    {
        try
        {
            if (action != null) await action();
        }
        catch (Exception e)
        {
            if (e is HttpWrapperException)
            {
                throw;
            }
                
            GarlelioLogger.AddError(e);
        }
    }
}
