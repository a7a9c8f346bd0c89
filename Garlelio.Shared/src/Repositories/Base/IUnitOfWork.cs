/*
 * Unit-of-work contract. It hands out DbContext instances, synchronously or asynchronously, and
 * runs a delegate against a context inside a transaction.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Threading.Tasks;

namespace Garlelio.Shared.Repositories.Base;

public interface IUnitOfWork
{
    #region Methods

    DbContext CreateDbContext();
    Task<DbContext> CreateDbContextAsync();
    void ExecuteInTransaction(Action<DbContext> action);
    /// <summary>
    /// The callback receives the DbContext and returns a Task, so it can await work inside the
    /// transaction.
    /// </summary>
    Task ExecuteInTransactionAsync(Func<DbContext, Task> action);

    #endregion
}
