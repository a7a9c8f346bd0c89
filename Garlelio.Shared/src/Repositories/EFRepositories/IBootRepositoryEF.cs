/*
 * Repository contract for storing, reading and removing one BootData record.
 */
using Garlelio.Shared.Model;

namespace Garlelio.Shared.Repositories.EFRepositories;

public interface IBootRepositoryEF
{
    #region Methods

    BootData GetBoot();
    void RemoveBoot();
    void AddBoot(BootData boot);

    #endregion
}
