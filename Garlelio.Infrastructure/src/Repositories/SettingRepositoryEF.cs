/*
 * Declares four repositories, one for each settings model, that add no logic of their own. Each
 * inherits all its behavior from EFRepositoryBase for its settings type, takes an AppDbContext
 * factory in its constructor and hands it to that base, and is exposed through a matching
 * interface.
 */
using Garlelio.Infrastructure.Repositories.Base;
using Garlelio.Shared.Model.Setting;
using Garlelio.Shared.Repositories.EFRepositories;
using Microsoft.EntityFrameworkCore;

namespace Garlelio.Infrastructure.Repositories;

public class GeneralSettingsRepositoryEF : EFRepositoryBase<GeneralSettings>, IGeneralSettingsRepositoryEF
{
    /// <summary>
    /// The constructor only forwards the factory to the base; the three classes below repeat this
    /// same pattern for their own settings types.
    /// </summary>
    public GeneralSettingsRepositoryEF(IDbContextFactory<AppDbContext> context) : base(context)
    {
    }
}
public class AutoTrackerSettingsRepositoryEF : EFRepositoryBase<AutoTrackerSettings>, IAutoTrackerSettingsRepositoryEF
{
    public AutoTrackerSettingsRepositoryEF(IDbContextFactory<AppDbContext> context) : base(context)
    {
    }
}
public class LocalWorkspaceSettingsRepositoryEF : EFRepositoryBase<LocalWorkspaceSettings>, ILocalWorkspaceSettingsRepositoryEF
{
    public LocalWorkspaceSettingsRepositoryEF(IDbContextFactory<AppDbContext> context) : base(context)
    {
    }
}
public class TimeTrackingSettingsRepositoryEF : EFRepositoryBase<TimeTrackingSettings>, ITimeTrackingSettingsRepositoryEF
{
    public TimeTrackingSettingsRepositoryEF(IDbContextFactory<AppDbContext> context) : base(context)
    {
    }
}
