/*
 * Entity Framework repository contract. It combines the sync and async base repositories and adds
 * overloads that run on a DbContext the caller supplies. Because the caller owns that context,
 * several calls can share one context, for example inside an IUnitOfWork transaction. T must
 * derive from BaseModel.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Garlelio.Shared.Model.Base;
using Microsoft.EntityFrameworkCore;

namespace Garlelio.Shared.Repositories.Base;

public interface IEFRepository<T> : IRepository<T>, IEFRepositoryAsync<T>
    where T : BaseModel
{
    #region Methods

    /// <summary>
    /// The generic TDbContext is constrained to DbContext, so any derived context type is accepted
    /// without a cast.
    /// </summary>
    void Add<TDbContext>(T entity, TDbContext dbContext) where TDbContext : DbContext;
    void Add<TDbContext>(IEnumerable<T> entities, TDbContext dbContext) where TDbContext : DbContext;
    void Update<TDbContext>(T entity, TDbContext dbContext) where TDbContext : DbContext;
    void Update<TDbContext>(IEnumerable<T> entities, TDbContext dbContext) where TDbContext : DbContext;
    /// <summary>
    /// DeleteAll, DeleteById and predicate deletes return int. Entity-based deletes return nothing.
    /// </summary>
    int DeleteAll<TDbContext>(TDbContext dbContext) where TDbContext : DbContext;
    void Delete<TDbContext>(T entity, TDbContext dbContext) where TDbContext : DbContext;
    void Delete<TDbContext>(IEnumerable<T> entities, TDbContext dbContext) where TDbContext : DbContext;
    int DeleteById<TDbContext>(string id, TDbContext dbContext) where TDbContext : DbContext;
    int Delete<TDbContext>(Expression<Func<T, bool>> predicate, TDbContext dbContext) where TDbContext : DbContext;
    /// <summary>
    /// Checks a predicate against the supplied context rather than the repository's own.
    /// </summary>
    bool Exists<TDbContext>(Expression<Func<T, bool>> predicate, TDbContext dbContext) where TDbContext : DbContext;

    #endregion
}
