/*
 * Table-based screenshot repository. It looks up screenshots by time entry or workspace and swaps
 * a temporary entry id for a real one.
 */
using System.Collections.Generic;
using Garlelio.Shared.Model;
using Garlelio.Shared.Repositories.Base;

namespace Garlelio.Shared.Repositories.Interfaces;

public interface IScreenshotsRepository : IOldRepository<ScreenshotModel>
{
    #region Methods

    List<ScreenshotModel> GetAllScreenshotsFromDatabaseForCurrentEntry(string timeEntryId);
    List<ScreenshotModel> GetScreenshotsForCurrentWorkspace(string workspaceId);
    /// <summary>
    /// Takes the old id first, then the new one, matching the argument order of the EF
    /// ReplaceTimeEntryIdAsync.
    /// </summary>
    void ReplaceTemporaryEntryIdWithRealOne(string temporaryEntryId, string realEntryId);

    #endregion
}
