using Garlelio.Shared.Model.Deprecated;
using Garlelio.Shared.Repositories.Base;

namespace Garlelio.Shared.Repositories.Interfaces;

public interface IAutoTrackerSettingsRepository : IOldRepository<AutoTrackerSettingsOld>
{
}
