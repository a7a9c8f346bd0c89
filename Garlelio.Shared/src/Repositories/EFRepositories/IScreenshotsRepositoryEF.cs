/*
 * EF screenshot repository that adds re-pointing screenshots to another time entry and age-based
 * deletion.
 */
using System.Threading.Tasks;
using Garlelio.Shared.Model;
using Garlelio.Shared.Repositories.Base;

namespace Garlelio.Shared.Repositories.EFRepositories;

public interface IScreenshotsRepositoryEF : IEFRepository<ScreenshotModel>
{
    #region Methods

    Task ReplaceTimeEntryIdAsync(string timeEntryId, string newTimeEntryId);
    /// <summary>
    /// The age limit is given in whole days, and the call returns an int.
    /// </summary>
    Task<int> DeleteScreenshotsOlderThanAsync(int days);

    #endregion
}
