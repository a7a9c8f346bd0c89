/*
 * Saves, reads and clears boot data, each call with its own AppDbContext from the factory that is
 * disposed when the call ends, so only the factory is shared between calls. AddBoot stores the
 * domain object as a BootDataDb row, GetBoot maps the first row back or returns null, and
 * RemoveBoot empties the Boots table.
 */
using System.Linq;
using Garlelio.Infrastructure.Extensions;
using Garlelio.Infrastructure.Models;
using Garlelio.Infrastructure.Repositories.Base;
using Garlelio.Shared.Model;
using Garlelio.Shared.Repositories.EFRepositories;
using Microsoft.EntityFrameworkCore;

namespace Garlelio.Infrastructure.Repositories;

/// <summary>
/// EF Core implementation of <see cref="IBootRepositoryEF" /> over the single-row Boots table.
/// </summary>
public class BootRepositoryEF : IBootRepositoryEF
{
    protected readonly IDbContextFactory<AppDbContext> _dbContextFactory;

    public BootRepositoryEF(IDbContextFactory<AppDbContext> context)
    {
        _dbContextFactory = context;
    }

    public void AddBoot(BootData boot)
    {
        using (var db = _dbContextFactory.CreateDbContext())
        {
            db.Boots.Add(new BootDataDb(boot));
            db.SaveChanges();
        }
    }

    public BootData GetBoot()
    {
        using (var db = _dbContextFactory.CreateDbContext())
        {
            // With no rows this yields null, so a caller gets null rather than an exception before
            // any boot is added.
            var boot = db.Boots.FirstOrDefault();
            if (boot == null)
            {
                return null;
            }

            return boot.ToDomainModel();
        }
    }

    public void RemoveBoot()
    {
        using (var db = _dbContextFactory.CreateDbContext())
        {
            // Clears the table by its name, removing every row rather than only the one GetBoot
            // would return.
            db.DeleteAllFromTable("Boots");
            db.SaveChanges();
        }
    }
}
