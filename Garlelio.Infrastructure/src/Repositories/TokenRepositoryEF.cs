/*
 * Exposes AuthToken rows through the shared EF repository base by handing it the context factory,
 * with no queries of its own.
 */
using Garlelio.Infrastructure.Repositories.Base;
using Garlelio.Shared.Model.Token;
using Garlelio.Shared.Repositories.Base;
using Garlelio.Shared.Repositories.EFRepositories;
using Microsoft.EntityFrameworkCore;

namespace Garlelio.Infrastructure.Repositories;

public class TokenRepositoryEF : EFRepositoryBase<AuthToken>, ITokenRepositoryEF
{
    public TokenRepositoryEF(IDbContextFactory<AppDbContext> context) : base(context)
    {
    }
}
