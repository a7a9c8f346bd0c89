using System;
using System.Collections.Generic;
using System.Linq;
using Garlelio.Infrastructure.Repositories.Base;
using Garlelio.Shared.Model;
using Garlelio.Shared.Repositories.EFRepositories;
using Microsoft.EntityFrameworkCore;

namespace Garlelio.Infrastructure.Repositories;

/// <summary>
/// EF Core implementation of <see cref="IAppUpdateRepositoryEF" /> with version-ordered queries.
/// </summary>
public class AppUpdateRepositoryEF : EFRepositoryBase<AppUpdateInfo>, IAppUpdateRepositoryEF
{
    public AppUpdateRepositoryEF(IDbContextFactory<AppDbContext> context)
        : base(context)
    {
    }

    public IEnumerable<AppUpdateInfo> GetAllOrderedByVersion()
    {
        using (var dbContext = _dbContextFactory.CreateDbContext())
        {
            List<AppUpdateInfo> items = new List<AppUpdateInfo>();
            // Ordering is descending by the numeric parts of Version, so the first item is the
            // newest ("10.0" above "9.0") and the last is the oldest; unparsable versions sort
            // last. The list is filled before the context is disposed.
            items.AddRange(dbContext.Set<AppUpdateInfo>().AsEnumerable()
                .OrderByDescending(x => Version.TryParse(x.Version, out var version) ? version : new Version(0, 0))
                .ThenByDescending(x => x.Version));
            return items.AsReadOnly();
        }
    }

    public AppUpdateInfo GetLatestVersion()
    {
        // Loads every row to pick one; an empty table yields null rather than throwing from First.
        var items = GetAllOrderedByVersion();
        if (items == null || !items.Any())
        {
            return null;
        }

        return items.First();
    }

    public AppUpdateInfo GetOldestVersion()
    {
        var items = GetAllOrderedByVersion();
        if (items == null || !items.Any())
        {
            return null;
        }

        // Last works because the list is sorted newest first, so the final entry holds the lowest
        // Version.
        return items.Last();
    }
}
