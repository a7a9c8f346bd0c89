using Garlelio.Shared.Model;
using Garlelio.Shared.Repositories.Base;

namespace Garlelio.Shared.Repositories.Interfaces;

public interface IDataAnalyticsRepository : IOldRepository<DataAnalytics>
{
}
