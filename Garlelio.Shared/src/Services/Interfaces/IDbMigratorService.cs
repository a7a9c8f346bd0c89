/*
 * Migration contract that moves data from an older database file into EF storage and imports
 * on-disk screenshots into the database.
 */
using System.Threading.Tasks;

namespace Garlelio.Shared.Services.Interfaces;

public interface IDbMigratorService
{
    #region Methods

    void MigrateGlobalRepositoriesToEF(string oldDatabasePath);
    /// <summary>
    /// User settings are migrated per user and workspace, from the old database path given.
    /// </summary>
    void MigrateUserSettingsToEF(string oldDatabasePath, string userId, string workspaceId);
    void MigrateDataToEF();
    Task ImportOnDiskScreenshotsToDbAsync();

    #endregion
}
