using Garlelio.Infrastructure.Repositories.Base;
using Garlelio.Shared.Model;
using Garlelio.Shared.Repositories.EFRepositories;
using Microsoft.EntityFrameworkCore;

namespace Garlelio.Infrastructure.Repositories;

/// <summary>
/// EF Core implementation of <see cref="IAutoTrackerRepositoryEF" /> over <see cref="TrackingItem" />.
/// </summary>
public class AutoTrackerRepositoryEF : EFRepositoryBase<TrackingItem>, IAutoTrackerRepositoryEF
{
    /// <summary>
    /// All data access comes from the base class; this type only binds it to TrackingItem and the
    /// shared context factory.
    /// </summary>
    public AutoTrackerRepositoryEF(IDbContextFactory<AppDbContext> context)
        : base(context)
    {
    }
}
