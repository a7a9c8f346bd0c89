/*
 * Exposes PomodoroBreakEntry rows through the shared EF repository base by handing it the context
 * factory, and adds no queries of its own.
 */
using Garlelio.Infrastructure.Repositories.Base;
using Garlelio.Shared.Model;
using Garlelio.Shared.Repositories.Base;
using Garlelio.Shared.Repositories.EFRepositories;
using Microsoft.EntityFrameworkCore;

namespace Garlelio.Infrastructure.Repositories;

public class PomodoroBreakEntryRepositoryEF : EFRepositoryBase<PomodoroBreakEntry>, IPomodoroBreakEntryRepositoryEF
{
    public PomodoroBreakEntryRepositoryEF(IDbContextFactory<AppDbContext> context) : base(context)
    {
    }
}
