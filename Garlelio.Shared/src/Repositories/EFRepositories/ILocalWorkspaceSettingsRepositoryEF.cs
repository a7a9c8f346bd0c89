using Garlelio.Shared.Model.Setting;
using Garlelio.Shared.Repositories.Base;

namespace Garlelio.Shared.Repositories.EFRepositories;

public interface ILocalWorkspaceSettingsRepositoryEF : IEFRepository<LocalWorkspaceSettings>
{
}
