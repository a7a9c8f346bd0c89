using Garlelio.Shared.Model;
using Garlelio.Shared.Repositories.Base;

namespace Garlelio.Shared.Repositories.EFRepositories;

public interface IDataAnalyticsRepositoryEF : IEFRepository<DataAnalytics>
{
}
