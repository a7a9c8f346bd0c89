/*
 * Generic Entity Framework Core repository for any BaseModel type, with synchronous and
 * asynchronous add, update, delete, lookup and count operations. Most operations come in pairs.
 * One overload takes a caller's DbContext and only stages changes on it or runs a query through
 * it. The other creates a short-lived AppDbContext from the factory, delegates to the first, calls
 * SaveChanges and disposes the context. To combine several staged changes in one save, call the
 * context-taking overloads on one context and save it yourself. Id and predicate deletes use
 * ExecuteDelete, which acts on the database immediately instead of going through the change
 * tracker.
 */
using Garlelio.Shared.Model.Base;
using System.Linq.Expressions;

using Microsoft.EntityFrameworkCore;
using Garlelio.Shared.Repositories.Base;
using Garlelio.Shared.Extensions;
namespace Garlelio.Infrastructure.Repositories.Base
{
    /// <summary>
    /// The BaseModel constraint supplies the string id property that the id lookups and id deletes
    /// filter on.
    /// </summary>
    public abstract class EFRepositoryBase<T> : IEFRepository<T>, IEFRepositoryAsync<T> where T : BaseModel
    {
        /// <summary>
        /// A factory is held instead of a single context, so each standalone call gets its own
        /// context and no tracking state carries over between calls.
        /// </summary>
        protected readonly IDbContextFactory<AppDbContext> _dbContextFactory;

        public EFRepositoryBase(IDbContextFactory<AppDbContext> contextFactory)
        {
            _dbContextFactory = contextFactory;
        }


        #region Add

        /// <summary>
        /// Stages the entity in a fresh context and saves it; for a null entity the save runs with
        /// nothing pending.
        /// </summary>
        public void Add(T entity)
        {
            using (var context = _dbContextFactory.CreateDbContext())
            {
                Add(entity, context);
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Virtual so derived repositories can change how an entity is staged; nothing is written
        /// until the caller saves dbContext.
        /// </summary>
        public virtual void Add<TDbContext>(
            T entity,
            TDbContext dbContext
        ) where TDbContext : DbContext
        {
            if (entity == null)
            {
                return;
            }

            // Runs before the entity reaches the set, so any id it assigns is part of what is
            // tracked and inserted.
            entity.AssignIdIfEmpty();
            dbContext.Set<T>().Add(entity);
        }

        public void Add(IEnumerable<T> entities)
        {
            using (var context = _dbContextFactory.CreateDbContext())
            {
                Add(entities, context);

                context.SaveChanges();
            }
        }

        public virtual void Add<TDbContext>(
            IEnumerable<T> entities,
            TDbContext dbContext
        ) where TDbContext : DbContext
        {
            // A null or empty collection returns before any id is assigned or AddRange is called.
            if (entities == null || !entities.Any())
            {
                return;
            }

            // Every entity passes through AssignIdIfEmpty before the whole range is handed to
            // AddRange.
            foreach (var entity in entities)
            {
                entity.AssignIdIfEmpty();
            }

            dbContext.Set<T>().AddRange(entities);
        }

        #endregion

        #region [Update]

        #region [Sync]

        /// <summary>
        /// Update begins tracking the entity as Modified, so the save writes its columns by key; it
        /// works on detached instances such as those returned by GetAll.
        /// </summary>
        public void Update<TDbContext>(
            T entity,
            TDbContext dbContext
        ) where TDbContext : DbContext
        {
            if (entity == null)
            {
                return;
            }

            dbContext.Set<T>().Update(entity);
        }

        public void Update(T entity)
        {
            using (var context = _dbContextFactory.CreateDbContext())
            {
                Update(entity, context);
                context.SaveChanges();
            }
        }

        public void Update<TDbContext>(
            IEnumerable<T> entities,
            TDbContext dbContext
        ) where TDbContext : DbContext
        {
            // Unlike the Add overload, only null is skipped; an empty collection reaches
            // UpdateRange, which then stages nothing.
            if (entities == null)
            {
                return;
            }

            dbContext.Set<T>().UpdateRange(entities);
        }

        public void Update(IEnumerable<T> entities)
        {
            using (var context = _dbContextFactory.CreateDbContext())
            {
                Update(entities, context);
                context.SaveChanges();
            }
        }

        #endregion



        #endregion

        #region Delete

        /// <summary>
        /// Returns the row count from ExecuteDelete; the SaveChanges count that follows is
        /// discarded.
        /// </summary>
        public int DeleteAll()
        {
            using (var context = _dbContextFactory.CreateDbContext())
            {
                var result = DeleteAll(context);
                context.SaveChanges();
                return result;
            }
        }

        /// <summary>
        /// ExecuteDelete sends one DELETE for every row of T straight to the database, independent
        /// of SaveChanges and of any tracked entities, and returns the rows affected.
        /// </summary>
        public int DeleteAll<TDbContext>(TDbContext dbContext) where TDbContext : DbContext
            => dbContext.Set<T>().ExecuteDelete();

        /// <summary>
        /// The result here is the SaveChanges count of entries written, for example 1 after
        /// removing one existing row.
        /// </summary>
        public int Delete(T entity)
        {
            using (var context = _dbContextFactory.CreateDbContext())
            {
                Delete(entity, context);
                return context.SaveChanges();
            }
        }
        /// <summary>
        /// Remove marks the entity Deleted and attaches it if it is untracked, so only its key
        /// matters; the row goes when the caller saves.
        /// </summary>
        public void Delete<TDbContext>(T entity, TDbContext dbContext) where TDbContext : DbContext
        {
            dbContext.Set<T>().Remove(entity);
        }

        /// <summary>
        /// Returns the rows removed by ExecuteDelete, for example 0 when no row has the id and 1
        /// when one does.
        /// </summary>
        public int DeleteById(string id)
        {
            using (var context = _dbContextFactory.CreateDbContext())
            {
                var result = DeleteById(id, context);
                context.SaveChanges();
                return result;
            }
        }

        /// <summary>
        /// The comparison is translated to SQL and runs at once, without loading the entity.
        /// </summary>
        public int DeleteById<TDbContext>(string id, TDbContext dbContext) where TDbContext : DbContext
            => dbContext.Set<T>().Where(x => x.id == id).ExecuteDelete();

        /// <summary>
        /// Returns the ExecuteDelete count of rows matching the predicate; the later SaveChanges
        /// has no staged work from this call.
        /// </summary>
        public int Delete(Expression<Func<T, bool>> predicate)
        {
            using (var context = _dbContextFactory.CreateDbContext())
            {
                var result = Delete(predicate, context);
                context.SaveChanges();
                return result;
            }
        }

        /// <summary>
        /// The predicate must be translatable to SQL because the filter and the delete both run in
        /// the database.
        /// </summary>
        public int Delete<TDbContext>(Expression<Func<T, bool>> predicate, TDbContext dbContext) where TDbContext : DbContext
            => dbContext.Set<T>().Where(predicate).ExecuteDelete();

        /// <summary>
        /// Staged only: RemoveRange marks each entity Deleted for the caller's next save.
        /// </summary>
        public void Delete<TDbContext>(IEnumerable<T> entities, TDbContext dbContext) where TDbContext : DbContext
            => dbContext.Set<T>().RemoveRange(entities);


        /// <summary>
        /// Returns the SaveChanges count, for example 3 after removing three existing rows.
        /// </summary>
        public int Delete(IEnumerable<T> entites)
        {
            using (var context = _dbContextFactory.CreateDbContext())
            {
                Delete(entites, context);
                return context.SaveChanges();
            }
        }

        #endregion

        #region GetAll

        /// <summary>
        /// Has no AsNoTracking, unlike GetAll, but the context is disposed on return, so either way
        /// the entity is no longer tracked by a live context; to persist edits, pass it to Update.
        /// Returns null when no row matches.
        /// </summary>
        public T GetById(string id)
        {
            using var context = _dbContextFactory.CreateDbContext();
            return context.Set<T>().FirstOrDefault(x => x.id == id);
        }


        /// <summary>
        /// AsNoTracking skips snapshotting, since the context is disposed before the list can be
        /// changed through it.
        /// </summary>
        public List<T> GetAll()
        {
            using var context = _dbContextFactory.CreateDbContext();
            return context.Set<T>().AsNoTracking().ToList();
        }



        /// <summary>
        /// The predicate is translated to SQL and filtered in the database, not in memory.
        /// </summary>
        public List<T> Get(Expression<Func<T, bool>> predicate)
        {
            using var context = _dbContextFactory.CreateDbContext();
            return context.Set<T>().Where(predicate).AsNoTracking().ToList();
        }

        /// <summary>
        /// There is no ordering, so when several rows match, the one returned depends on the
        /// database's row order; returns null when none match.
        /// </summary>
        public T GetFirst(Expression<Func<T, bool>> predicate)
        {
            using var context = _dbContextFactory.CreateDbContext();
            var query = context.Set<T>();
            return query.FirstOrDefault(predicate);
        }

        /// <summary>
        /// Names AppDbContext as the type argument to reuse the context-taking overload with the
        /// factory's context.
        /// </summary>
        public bool Exists(Expression<Func<T, bool>> predicate)
        {
            using var context = _dbContextFactory.CreateDbContext();
            return Exists<AppDbContext>(predicate, context);
        }


        /// <summary>
        /// Any is executed as a database existence query and returns false for an empty table.
        /// </summary>
        public bool Exists<TDbContext>(Expression<Func<T, bool>> predicate, TDbContext dbContext) where TDbContext : DbContext
            => dbContext.Set<T>().Any(predicate);


        /// <summary>
        /// Count runs in the database and returns an int, so only the total comes back, not the
        /// rows.
        /// </summary>
        public int RowsCount()
        {
            using (var context = _dbContextFactory.CreateDbContext())
            {
                return context.Set<T>().Count();
            }
        }

        public int RowsCount(Expression<Func<T, bool>> predicate)
        {
            using (var context = _dbContextFactory.CreateDbContext())
            {
                return context.Set<T>().Count(predicate);
            }
        }

        #endregion
        /// <summary>
        /// Async counterpart of Add: creates the context asynchronously, stages the entity and
        /// awaits the save.
        /// </summary>
        public async Task AddAsync(T entity)
        {
            using var context = await _dbContextFactory.CreateDbContextAsync();
            await AddAsync(entity, context);
            await context.SaveChangesAsync();
        }

        /// <summary>
        /// Uses DbSet.AddAsync, which differs from Add only when a value generator needs
        /// asynchronous access.
        /// </summary>
        public virtual async Task AddAsync<TDbContext>(
            T entity,
            TDbContext dbContext
        ) where TDbContext : DbContext
        {
            if (entity == null)
            {
                return;
            }

            entity.AssignIdIfEmpty();
            await dbContext.Set<T>().AddAsync(entity);
        }

        #region AddAsync

        public async Task AddAsync(IEnumerable<T> entities)
        {
            using var context = await _dbContextFactory.CreateDbContextAsync();
            await AddAsync(entities, context);
            await context.SaveChangesAsync();

        }

        /// <summary>
        /// Same rules as the synchronous range Add: null or empty input returns early, and every
        /// entity gets AssignIdIfEmpty before AddRangeAsync.
        /// </summary>
        public virtual async Task AddAsync<TDbContext>(
            IEnumerable<T> entities,
            TDbContext dbContext
        ) where TDbContext : DbContext
        {
            if (entities == null || !entities.Any())
            {
                return;
            }

            foreach (var entity in entities)
            {
                entity.AssignIdIfEmpty();
            }

            await dbContext.Set<T>().AddRangeAsync(entities);
        }
        #endregion

        #region [Update]

        #region [Async]


        /// <summary>
        /// DbSet.Update is synchronous, so this returns a completed task just to fit the async
        /// interface; staging happens before the method returns.
        /// </summary>
        public Task UpdateAsync<TDbContext>(
            T entity,
            TDbContext dbContext
        ) where TDbContext : DbContext
        {
            if (entity == null)
            {
                return Task.CompletedTask;
            }

            dbContext.Set<T>().Update(entity);

            return Task.CompletedTask;
        }

        public async Task UpdateAsync(T entity)
        {
            using var context = await _dbContextFactory.CreateDbContextAsync();
            await UpdateAsync(entity, context);
            await context.SaveChangesAsync();
        }

        /// <summary>
        /// As in the synchronous overload, only null is skipped; an empty collection stages
        /// nothing.
        /// </summary>
        public Task UpdateAsync<TDbContext>(
            IEnumerable<T> entities,
            TDbContext dbContext
        ) where TDbContext : DbContext
        {
            if (entities == null)
            {
                return Task.CompletedTask;
            }


            dbContext.Set<T>().UpdateRange(entities);
            return Task.CompletedTask;
        }

        public async Task UpdateAsync(IEnumerable<T> entities)
        {
            using var context = await _dbContextFactory.CreateDbContextAsync();
            await UpdateAsync(entities, context);

            await context.SaveChangesAsync();
        }

        #endregion

        #endregion


        #region DeleteAsync

        /// <summary>
        /// Returns the ExecuteDeleteAsync row count, not the count from the save that follows it.
        /// </summary>
        public async Task<int> DeleteAllAsync()
        {
            using var context = await _dbContextFactory.CreateDbContextAsync();
            var result = await DeleteAllAsync(context);
            await context.SaveChangesAsync();

            return result;
        }

        /// <summary>
        /// Returns the task directly without awaiting; the delete runs in the database when the
        /// task runs, outside the change tracker.
        /// </summary>
        public Task<int> DeleteAllAsync<TDbContext>(TDbContext dbContext) where TDbContext : DbContext
        {
            return dbContext.Set<T>().ExecuteDeleteAsync();
        }

        public async Task<int> DeleteAsync(T entity)
        {
            using var context = await _dbContextFactory.CreateDbContextAsync();
            await DeleteAsync(entity, context);
            return await context.SaveChangesAsync();
        }

        /// <summary>
        /// Marks the entity Deleted and completes at once; the actual delete waits for the caller's
        /// save.
        /// </summary>
        public Task DeleteAsync<TDbContext>(
            T entity,
            TDbContext dbContext
        ) where TDbContext : DbContext
        {
            dbContext.Set<T>().Remove(entity);
            return Task.CompletedTask;
        }


        /// <summary>
        /// Returns 0 when no row has the id, because the count comes from ExecuteDeleteAsync.
        /// </summary>
        public async Task<int> DeleteByIdAsync(string id)
        {
            using var context = await _dbContextFactory.CreateDbContextAsync();
            var result = await DeleteByIdAsync(id, context);
            await context.SaveChangesAsync();
            return result;
        }

        /// <summary>
        /// The id filter and the delete both run as one database statement.
        /// </summary>
        public Task<int> DeleteByIdAsync<TDbContext>(string id, TDbContext dbContext) where TDbContext : DbContext
        {
            return dbContext.Set<T>().Where(x => x.id == id).ExecuteDeleteAsync();
        }

        public async Task<int> DeleteAsync(Expression<Func<T, bool>> predicate)
        {
            using var context = await _dbContextFactory.CreateDbContextAsync();
            var result = await DeleteAsync(predicate, context);
            await context.SaveChangesAsync();
            return result;
        }

        /// <summary>
        /// The returned count is the number of matching rows removed, for example 0 when the
        /// predicate matches nothing.
        /// </summary>
        public Task<int> DeleteAsync<TDbContext>(Expression<Func<T, bool>> predicate, TDbContext dbContext) where TDbContext : DbContext
        {
            return dbContext.Set<T>().Where(predicate).ExecuteDeleteAsync();
        }

        /// <summary>
        /// Staged only, like the synchronous RemoveRange overload; the returned task is already
        /// complete.
        /// </summary>
        public Task DeleteAsync<TDbContext>(IEnumerable<T> entities, TDbContext dbContext) where TDbContext : DbContext
        {
            dbContext.Set<T>().RemoveRange(entities);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns the SaveChanges count of entries written for the removed entities.
        /// </summary>
        public async Task<int> DeleteAsync(IEnumerable<T> entites)
        {
            using var context = await _dbContextFactory.CreateDbContextAsync();
            await DeleteAsync(entites, context);
            return await context.SaveChangesAsync();
        }
        #endregion


        #region GetAllAsync

        /// <summary>
        /// Returns null when no row has the id; the result is not tracked by a live context once
        /// the method returns.
        /// </summary>
        public async Task<T> GetByIdAsync(string id)
        {
            using var context = await _dbContextFactory.CreateDbContextAsync();
            return await context.Set<T>().FirstOrDefaultAsync(x => x.id == id);
        }

        public async Task<List<T>> GetAllAsync()
        {
            using var context = await _dbContextFactory.CreateDbContextAsync();
            // AsNoTracking avoids building snapshots for a context that is disposed as soon as the
            // list is returned.
            return await context.Set<T>().AsNoTracking().ToListAsync();
        }

        public async Task<List<T>> GetAsync(Expression<Func<T, bool>> predicate)
        {
            using var context = await _dbContextFactory.CreateDbContextAsync();
            // The predicate must be translatable to SQL, since filtering happens in the database.
            return await context.Set<T>().Where(predicate).AsNoTracking().ToListAsync();
        }

        public async Task<T> GetFirstAsync(Expression<Func<T, bool>> predicate)
        {
            using var context = await _dbContextFactory.CreateDbContextAsync();
            // Without an ordering, the row chosen among several matches depends on the database.
            return await context.Set<T>().FirstOrDefaultAsync(predicate);
        }

        public async Task<bool> ExistsAsync(Expression<Func<T, bool>> predicate)
        {
            using var context = await _dbContextFactory.CreateDbContextAsync();
            return await ExistsAsync(predicate, context);
        }

        /// <summary>
        /// Returns the AnyAsync task directly, so the query runs on the caller's context when
        /// awaited.
        /// </summary>
        public Task<bool> ExistsAsync<TDbContext>(Expression<Func<T, bool>> predicate, TDbContext dbContext) where TDbContext : DbContext
        {
            return dbContext.Set<T>().AnyAsync(predicate);
        }

        public async Task<int> RowsCountAsync()
        {
            using var context = await _dbContextFactory.CreateDbContextAsync();
            // CountAsync runs in the database and returns only the total.
            return await context.Set<T>().CountAsync();
        }

        public async Task<int> RowsCountAsync(Expression<Func<T, bool>> predicate)
        {
            using var context = await _dbContextFactory.CreateDbContextAsync();
            // Counts only rows matching the predicate, for example 0 when none match, without
            // loading any rows.
            return await context.Set<T>().CountAsync(predicate);
        }


        #endregion
    }
}
