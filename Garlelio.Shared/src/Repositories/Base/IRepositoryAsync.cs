/*
 * Async counterpart of IRepository. Each query or delete returns a Task of its result, and adds
 * and updates return a bare Task. Predicates are expression trees, so the implementation can
 * inspect them instead of only invoking them.
 */
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Garlelio.Shared.Model.Base;

namespace Garlelio.Shared.Repositories.Base;

public interface IRepositoryAsync<T> where T : BaseModel
{
    #region Methods

    Task<int> DeleteAllAsync();
    /// <summary>
    /// Returns Task&lt;int&gt;, while the EF overload with a DbContext returns a plain Task.
    /// </summary>
    Task<int> DeleteAsync(T entity);
    Task<int> DeleteAsync(IEnumerable<T> entites);
    Task<int> DeleteByIdAsync(string id);
    Task<int> DeleteAsync(Expression<Func<T, bool>> predicate);
    Task<bool> ExistsAsync(Expression<Func<T, bool>> predicate);
    Task<List<T>> GetAllAsync();
    Task<T> GetByIdAsync(string id);
    Task<List<T>> GetAsync(Expression<Func<T, bool>> predicate);
    /// <summary>
    /// Returns a single entity for the first predicate match, where GetAsync returns every match as
    /// a list.
    /// </summary>
    Task<T> GetFirstAsync(Expression<Func<T, bool>> predicate);
    Task AddAsync(T entity);
    Task AddAsync(IEnumerable<T> entities);
    Task<int> RowsCountAsync();
    Task<int> RowsCountAsync(Expression<Func<T, bool>> predicate);
    Task UpdateAsync(T entity);
    Task UpdateAsync(IEnumerable<T> entities);

    #endregion
}
