/*
 * EF repository for app update records, with queries ordered by version.
 */
using System.Collections.Generic;
using Garlelio.Shared.Model;
using Garlelio.Shared.Repositories.Base;

namespace Garlelio.Shared.Repositories.EFRepositories;

public interface IAppUpdateRepositoryEF : IEFRepository<AppUpdateInfo>
{
    #region Methods

    /// <summary>
    /// Returns IEnumerable, where the older IAppUpdateRepository returns List.
    /// </summary>
    IEnumerable<AppUpdateInfo> GetAllOrderedByVersion();
    AppUpdateInfo GetLatestVersion();
    AppUpdateInfo GetOldestVersion();

    #endregion
}
