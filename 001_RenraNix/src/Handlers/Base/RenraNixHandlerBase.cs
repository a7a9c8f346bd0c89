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
    /// Exceptions thrown synchronously by the action are caught; a fault inside the returned task
    /// is not.
    /// </summary>
    protected static Task<TResult> PerformHandlerActionWithResultAsync<TResult>(Func<Task<TResult>> action,
        TResult defaultResult = default)
    {
        try
        {
            // A null action yields the type's default, not defaultResult.
            return action == null ? Task.FromResult<TResult>(default) : action();
        }
        catch (Exception e)
        {
            // HttpWrapperException is rethrown so the global error handler's outcome reaches the
            // caller; anything else is logged and replaced by defaultResult.
            if (e is HttpWrapperException)
            {
                throw;
            }
                
            GarlelioLogger.AddError(e);
            return Task.FromResult(defaultResult);
        }
    }

    protected static Task PerformHandlerActionWithoutResultAsync(Func<Task> action)
    {
        try
        {
            // A null action is a no-op.
            return action != null ? action() : Task.CompletedTask;
        }
        catch (Exception e)
        {
            if (e is HttpWrapperException)
            {
                throw;
            }
                
            GarlelioLogger.AddError(e);
            return Task.CompletedTask;
        }
    }
}
