/*
 * Table-based app update repository with version-ordered lookups built on IOldRepository.
 */
using System.Collections.Generic;
using Garlelio.Shared.Model;
using Garlelio.Shared.Repositories.Base;

namespace Garlelio.Shared.Repositories.Interfaces;

public interface IAppUpdateRepository : IOldRepository<AppUpdateInfo>
{
    #region Methods

    /// <summary>
    /// Returns a List, where the EF counterpart returns IEnumerable.
    /// </summary>
    List<AppUpdateInfo> GetAllOrderedByVersion();
    AppUpdateInfo GetLatestVersion();
    AppUpdateInfo GetOldestVersion();

    #endregion
}
