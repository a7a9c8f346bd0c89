/*
 * Synchronous repository contract over BaseModel entities. It offers lookup by id or expression
 * predicate, single and bulk add, update and delete, existence checks and row counts.
 */
using System.Collections.Generic;
using Garlelio.Shared.Model.Base;
using System.Linq.Expressions;
using System;

namespace Garlelio.Shared.Repositories.Base;

public interface IRepository<T> where T : BaseModel
{
    #region Methods

    /// <summary>
    /// Takes a string id, matching IBaseModel.id.
    /// </summary>
    T GetById(string id);
    List<T> GetAll();
    List<T> Get(Expression<Func<T, bool>> predicate);
    T GetFirst(Expression<Func<T, bool>> predicate);
    void Add(T entity);
    void Add(IEnumerable<T> entities);
    void Update(T entity);
    void Update(IEnumerable<T> entities);
    /// <summary>
    /// Every delete returns an int, including the entity and collection forms, unlike their EF
    /// context overloads.
    /// </summary>
    int DeleteAll();
    int Delete(T entity);
    int Delete(IEnumerable<T> entites);
    int DeleteById(string id);
    int Delete(Expression<Func<T, bool>> predicate);
    bool Exists(Expression<Func<T, bool>> predicate);
    int RowsCount();
    /// <summary>
    /// Counts only the rows matching the predicate. The parameterless overload counts all rows.
    /// </summary>
    int RowsCount(Expression<Func<T, bool>> predicate);

    #endregion
}
