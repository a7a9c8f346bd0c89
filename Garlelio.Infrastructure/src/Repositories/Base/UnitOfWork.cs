/*
 * Hands out AppDbContext instances from an injected factory and runs caller work inside a database
 * transaction. Both transaction methods create a fresh context, run the action on it, save and
 * then commit, and any exception triggers a rollback and is rethrown. The synchronous variant also
 * holds a lock shared by every UnitOfWork instance, so synchronous transactions in the process run
 * one at a time; the async variant takes no lock.
 */
using Garlelio.Shared.Repositories.Base;
using Garlelio.Shared.Services;
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;

namespace Garlelio.Infrastructure.Repositories.Base
{
    public class UnitOfWork : IUnitOfWork
    {
        /// <summary>
        /// Being static, this lock serializes ExecuteInTransaction across all instances, not only
        /// within one object.
        /// </summary>
        private static readonly Lock _transactionLockObject = new();

        private readonly IDbContextFactory<AppDbContext> _contextFactory;

        public UnitOfWork(IDbContextFactory<AppDbContext> contextFactory)
        {
            _contextFactory = contextFactory;
        }

        #region IUnitOfWork

        /// <summary>
        /// Each call returns a new context, which the caller owns and should dispose.
        /// </summary>
        public DbContext CreateDbContext()
        {
            AppDbContext result = _contextFactory.CreateDbContext();

            return result;
        }

        public async Task<DbContext> CreateDbContextAsync()
        {
            AppDbContext result = await _contextFactory.CreateDbContextAsync();

            return result;
        }

        /// <summary>
        /// The using declarations are disposed in reverse order when the method exits (transaction,
        /// then context, then lock scope), so the lock stays held until the context has been
        /// disposed.
        /// </summary>
        public void ExecuteInTransaction(Action<DbContext> action)
        {
            using Lock.Scope scope = _transactionLockObject.EnterScope();

            using AppDbContext dbContext = _contextFactory.CreateDbContext();
            using var transaction = dbContext.Database.BeginTransaction();

            try
            {
                action.Invoke(dbContext);

                // SaveChanges runs before Commit so the action's tracked changes are written
                // inside the transaction; committing first would leave them outside it.
                dbContext.SaveChanges();

                transaction.Commit();
            }
            catch
            {
                // A null action also ends up here, because calling Invoke on null throws inside
                // the try block.
                transaction.Rollback();

                // Propagate the exception upward
                throw;
            }
        }

        /// <summary>
        /// Execute the action within transaction, so when some operation inside is failed
        /// all other that already succeeded are rolled back and the exception is propagated.
        /// </summary>
        public async Task ExecuteInTransactionAsync(Func<DbContext, Task> action)
        {
            // A null action returns before any context or transaction is created, which the
            // synchronous version does not do.
            if (action == null)
            {
                return;
            }

            using AppDbContext dbContext = await _contextFactory.CreateDbContextAsync();
            using var transaction = await dbContext.Database.BeginTransactionAsync();

            try
            {
                await action(dbContext);
                // If SaveChangesAsync or CommitAsync fails, the catch block below still rolls back
                // everything the action wrote.
                await dbContext.SaveChangesAsync();
                await transaction.CommitAsync();
            }
            catch
            {
                await transaction.RollbackAsync();

                // Propagate the exception upward
                throw;
            }
        }

        #endregion IUnitOfWork
    }
}
