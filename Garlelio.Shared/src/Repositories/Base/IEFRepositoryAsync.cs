/*
 * Async twin of the context-taking EF repository calls, each returning a Task. It extends
 * IRepositoryAsync, so it also inherits the context-free async members.
 */
using System.Linq.Expressions;
using Garlelio.Shared.Model.Base;
using Microsoft.EntityFrameworkCore;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;

namespace Garlelio.Shared.Repositories.Base;

public interface IEFRepositoryAsync<T> : IRepositoryAsync<T>
    where T : BaseModel
{
    #region Methods

    Task AddAsync<TDbContext>(T entity, TDbContext dbContext) where TDbContext : DbContext;
    Task AddAsync<TDbContext>(IEnumerable<T> entities, TDbContext dbContext) where TDbContext : DbContext;
    Task UpdateAsync<TDbContext>(T entity, TDbContext dbContext) where TDbContext : DbContext;
    Task UpdateAsync<TDbContext>(IEnumerable<T> entities, TDbContext dbContext) where TDbContext : DbContext;
    Task<int> DeleteAllAsync<TDbContext>(TDbContext dbContext) where TDbContext : DbContext;
    /// <summary>
    /// Returns a plain Task, unlike the inherited DeleteAsync(T), which returns Task&lt;int&gt;.
    /// The extra DbContext parameter is what lets both overloads coexist.
    /// </summary>
    Task DeleteAsync<TDbContext>(T entity, TDbContext dbContext) where TDbContext : DbContext;
    Task DeleteAsync<TDbContext>(IEnumerable<T> entities, TDbContext dbContext) where TDbContext : DbContext;
    Task<int> DeleteByIdAsync<TDbContext>(string id, TDbContext dbContext) where TDbContext : DbContext;
    /// <summary>
    /// The predicate is an expression tree rather than a compiled delegate, so the implementation
    /// can inspect it instead of only invoking it.
    /// </summary>
    Task<int> DeleteAsync<TDbContext>(Expression<Func<T, bool>> predicate, TDbContext dbContext) where TDbContext : DbContext;
    Task<bool> ExistsAsync<TDbContext>(Expression<Func<T, bool>> predicate, TDbContext dbContext) where TDbContext : DbContext;

    #endregion
}
