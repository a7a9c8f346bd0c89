/*
 * Registers the Entity Framework repository for app config key-value rows; all behaviour comes
 * from the shared base repository and context factory.
 */
using Garlelio.Infrastructure.Repositories.Base;
using Garlelio.Shared.Model;
using Garlelio.Shared.Repositories.EFRepositories;
using Microsoft.EntityFrameworkCore;

namespace Garlelio.Infrastructure.Repositories;

public class AppConfigRepositoryEF: EFRepositoryBase<AppConfigKeyValue>, IAppConfigRepositoryEF
{
    public AppConfigRepositoryEF(IDbContextFactory<AppDbContext> context) : base(context)
    {
    }
}
