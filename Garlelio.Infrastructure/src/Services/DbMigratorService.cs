/*
 * Moves data from older storage into the Entity Framework database: rows from a legacy database
 * file, JSON settings, data and error files, domain token files, and screenshot images kept on
 * disk. Each source is read, reshaped where the new entity differs, and written through the
 * injected unit of work or the local-data and domain-info handlers. The JSON and token files are
 * deleted only after their write returns, and on-disk screenshots only after they are read into
 * the database. Most steps catch and log their own exceptions, so a failing source keeps its file
 * for a later call while the others still run.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using EFCore.BulkExtensions;
using Garlelio.Infrastructure.Models;
using Garlelio.Infrastructure.Repositories.Base;
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Logger;
using Garlelio.Shared.Model;
using Garlelio.Shared.Model.Deprecated;
using Garlelio.Shared.Model.Setting;
using Garlelio.Shared.Model.Token;
using Garlelio.Shared.Repositories;
using Garlelio.Shared.Repositories.Base;
using Garlelio.Shared.Services.Interfaces;
using Microsoft.EntityFrameworkCore;
using Point = System.Drawing.Point;

namespace Garlelio.Infrastructure.Services;

public class DbMigratorService : IDbMigratorService
{
    /// <summary>
    /// Receives the deserialized data container and error entries, which are not written through
    /// the unit of work.
    /// </summary>
    private readonly ILocalDataHandler _localDataHandler;
    /// <summary>
    /// Read to skip domain migration when domain info already exists, and written with the value
    /// built from the token files.
    /// </summary>
    private readonly IDomainInfoHandler _domainInfoHandler;
    /// <summary>
    /// Runs every direct database write in this class through its transaction callbacks.
    /// </summary>
    private readonly IUnitOfWork _unitOfWork;

    public DbMigratorService(IBootHandler bootHandler, ILocalDataHandler localDataHandler,
        IDomainInfoHandler domainInfoHandler, IUnitOfWork unitOfWork)
    {
        _localDataHandler = localDataHandler;
        _domainInfoHandler = domainInfoHandler;
        _unitOfWork = unitOfWork;
    }

    /// <summary>
    /// Copies the shared, non-user tables from the legacy database file into the new context; the
    /// legacy file itself is left on disk.
    /// </summary>
    public void MigrateGlobalRepositoriesToEF(string oldDatabasePath)
    {
        try
        {
            // A blank or missing path is a silent no-op, so this can be called on every start.
            if (string.IsNullOrWhiteSpace(oldDatabasePath) || !File.Exists(oldDatabasePath))
            {
                return;
            }

            _unitOfWork.ExecuteInTransaction(dbContext =>
            {
                // Any context other than AppDbContext ends the callback without writing anything.
                if (dbContext is not AppDbContext appContext)
                {
                    return;
                }

                // Boot old (global/shared)
                AppUpdateRepository appUpdateRepository = new(oldDatabasePath);
                // Each legacy repository reads from the same file passed in by the caller.
                BootRepository bootRepository = new(oldDatabasePath);
                AutoTrackerRepository autoTrackerRepository = new(oldDatabasePath);
                DataAnalyticsRepository dataAnalyticsRepository = new(oldDatabasePath);
                ScreenshotsRepository screenshotsRepository = new(oldDatabasePath);
                TokenRepository tokenRepository = new(oldDatabasePath);

                List<BootData> boots = bootRepository.GetAll();
                // Only exactly one boot row is copied; zero rows or several rows import nothing.
                if (boots is { Count: 1 })
                {
                    appContext.Boots.Add(new BootDataDb(boots[0]));
                }

                List<AppUpdateInfo> updateList = appUpdateRepository.GetAll();
                if (updateList is { Count: > 0 })
                {
                    // Existing update ids are kept and only empty ones get a value, unlike
                    // analytics and screenshots below, which always get new ids.
                    updateList.ForEach(x => x.AssignIdIfEmpty());
                    appContext.BulkInsertOrUpdate(updateList);
                }

                List<TrackingItem> trackingItems = autoTrackerRepository.GetAll();
                if (trackingItems is { Count: > 0 })
                {
                    appContext.BulkInsertOrUpdate(trackingItems);
                }

                List<DataAnalytics> dataAnalyticsList = dataAnalyticsRepository.GetAll();
                if (dataAnalyticsList is { Count: > 0 })
                {
                    // Every analytics row gets a fresh id before the bulk insert, whatever id it
                    // had.
                    dataAnalyticsList.ForEach(x => x.id = IdUtil.GenerateId());
                    appContext.BulkInsertOrUpdate(dataAnalyticsList);
                }

                List<ScreenshotModel> screenshots = screenshotsRepository.GetAll();
                if (screenshots is { Count: > 0 })
                {
                    screenshots.ForEach(x =>
                    {
                        // A null content becomes an empty array; such rows are the ones
                        // ImportOnDiskScreenshotsToDbAsync later fills from disk.
                        x.content ??= [];
                        x.id = IdUtil.GenerateId();
                    });
                    appContext.BulkInsertOrUpdate(screenshots);
                }

                List<AuthToken> tokens = tokenRepository.GetAll();
                // As with boots, the token is copied only when there is exactly one.
                if (tokens is { Count: 1 })
                {
                    tokens[0].AssignIdIfEmpty();
                    appContext.Tokens.Add(tokens[0]);
                }
            });
        }
        catch (Exception ex)
        {
            // Any read or insert failure is only logged, so the caller cannot tell whether the
            // copy happened.
            GarlelioLogger.AddError(ex);
        }
    }

    /// <summary>
    /// Moves screenshot images from the storage directory into the content column of rows that lack
    /// it, then deletes the files that were read.
    /// </summary>
    public async Task ImportOnDiskScreenshotsToDbAsync()
    {
        try
        {
            string storageDirectory = ApplicationFilesPaths.ScreenshotAbsoluteUrl;
            if (!Directory.Exists(storageDirectory))
            {
                // Without the storage directory there is nothing to backfill, and no database
                // query runs.
                return;
            }

            // Filled inside the transaction callback but used after it, so files are deleted only
            // when the callback has finished without throwing.
            List<string> importedFilePaths = [];

            await _unitOfWork.ExecuteInTransactionAsync(async dbContext =>
            {
                if (dbContext is not AppDbContext appContext)
                {
                    return;
                }

                // Backfill content from disk for rows that have none yet.
                List<ScreenshotModel> pendingRows = await appContext.Screenshots
                    .Where(x => x.content == null || x.content.Length == 0)
                    .ToListAsync();

                // No pending rows means no file is touched and the directory may still be removed
                // below if empty.
                if (pendingRows.Count == 0)
                {
                    return;
                }

                foreach (ScreenshotModel screenshot in pendingRows)
                {
                    string filePath = screenshot.absoluteUrl;
                    // A row whose file is gone cannot be backfilled, so the row itself is removed.
                    if (!FileUtil.FileExistsSafe(filePath))
                    {
                        appContext.Screenshots.Remove(screenshot);
                        continue;
                    }

                    try
                    {
                        // On a read failure the row keeps empty content and its file stays, so a
                        // later call retries it.
                        screenshot.content = await File.ReadAllBytesAsync(filePath);
                        importedFilePaths.Add(filePath);
                    }
                    catch (Exception ex)
                    {
                        // Only this row is skipped; the loop continues with the rest.
                        GarlelioLogger.AddError(ex, $"Failed to import on-disk screenshot: {filePath}");
                    }
                }
            });

            // Only remove files whose bytes actually ended up in the DB.
            FileUtil.DeleteMultipleFilesIfExist(importedFilePaths.ToArray());
            // Runs after the file deletions so a directory emptied by this import is removed in
            // the same call.
            DeleteScreenshotStorageDirectoryIfEmpty(storageDirectory);
        }
        catch (Exception ex)
        {
            GarlelioLogger.AddError(ex);
        }
    }

    /// <summary>
    /// Removes the screenshot folder only when it holds no files or subfolders; errors are logged,
    /// not thrown.
    /// </summary>
    private static void DeleteScreenshotStorageDirectoryIfEmpty(string storageDirectory)
    {
        try
        {
            if (Directory.Exists(storageDirectory) &&
                !Directory.EnumerateFileSystemEntries(storageDirectory).Any())
            {
                // Non-recursive delete, matching the emptiness check just above.
                Directory.Delete(storageDirectory);
            }
        }
        catch (Exception ex)
        {
            GarlelioLogger.AddError(ex);
        }
    }

    /// <summary>
    /// Turns a user's legacy JSON settings file into general, time-tracking, auto-tracker and
    /// workspace settings rows; this method has no catch, so read, parse or database failures reach
    /// the caller and the JSON file is kept.
    /// </summary>
    public void MigrateUserSettingsToEF(string oldDatabasePath, string userId, string workspaceId)
    {
        // The settings file path is per user, built by inserting userId into the path pattern.
        string deprecatedFile = string.Format(ApplicationFilesPaths.SettingsFile, userId);
        if (!File.Exists(deprecatedFile))
        {
            return;
        }

        GarlelioUserSettings? deprecated =
            JsonSerializer.Deserialize<GarlelioUserSettings>(File.ReadAllText(deprecatedFile));

        // Only the settings of the given workspace feed the general, time-tracking and
        // auto-tracker rows, while all workspaces are copied below.
        GarlelioSettings? garlelioSettings = deprecated!.GetSettings(workspaceId);

        AutoTrackerSettingsOld? oldAutoTrackerSettings =
            new AutoTrackerSettingsRepository(oldDatabasePath).GetAll()?.FirstOrDefault();

        _unitOfWork.ExecuteInTransaction(context =>
        {
            // All four inserts share one callback so they are written together.
            context.Set<GeneralSettings>().Add(ToGeneralSettings(garlelioSettings, userId));
            context.Set<TimeTrackingSettings>().Add(ToTimeTrackingSettings(garlelioSettings, userId));
            context.Set<AutoTrackerSettings>().Add(ToAutoTrackerSettings(garlelioSettings,
                oldAutoTrackerSettings, userId));
            context.Set<LocalWorkspaceSettings>().AddRange(ToLocalWorkspaceSettingsList(deprecated));
        });

        // Reached only after the transaction call returns, so the file survives a failed write.
        File.Delete(deprecatedFile);
    }

    /// <summary>
    /// Runs the three file-based migrations in order; container and error failures are logged
    /// inside their methods, while a domain-info failure propagates.
    /// </summary>
    public void MigrateDataToEF()
    {
        MigrateGarlelioContainerToEF();
        MigrateErrorEntriesToEF();
        MigrateDomainInfoToEF();
    }

    #region PRIVATE

    private void MigrateGarlelioContainerToEF()
    {
        // Read before the try, so this path lookup is the one step not covered by the catch.
        string dataFile = ApplicationFilesPaths.DataFile;

        try
        {
            if (!File.Exists(dataFile))
            {
                return;
            }

            GarlelioContainer? dataContainer =
                JsonSerializer.Deserialize<GarlelioContainer>(File.ReadAllText(dataFile));
            // A JSON null leaves the file on disk and imports nothing.
            if (dataContainer == null)
            {
                return;
            }

            _localDataHandler.AddDataContainer(dataContainer);

            // Deleted only after the handler accepted the container, so a failure retries on the
            // next call.
            File.Delete(dataFile);
        }
        catch (Exception ex)
        {
            GarlelioLogger.AddError(ex);
        }
    }

    private void MigrateErrorEntriesToEF()
    {
        try
        {
            string errorFile = ApplicationFilesPaths.ErrorFile;
            if (!File.Exists(errorFile))
            {
                return;
            }

            List<TimeEntry>? errorEntries =
                JsonSerializer.Deserialize<List<TimeEntry>>(File.ReadAllText(errorFile));
            // A null or empty list returns early and leaves the error file in place.
            if (errorEntries is not { Count: > 0 })
            {
                return;
            }

            _localDataHandler.AddErrorEntries(errorEntries);

            File.Delete(errorFile);
        }
        catch (Exception ex)
        {
            GarlelioLogger.AddError(ex);
        }
    }

    /// <summary>
    /// Builds domain info from the legacy token files only when none is stored yet; when it exists,
    /// the token files are left untouched.
    /// </summary>
    private void MigrateDomainInfoToEF()
    {
        DomainInfo? domainInfo = _domainInfoHandler.GetDomainInfo();
        if (domainInfo != null)
        {
            return;
        }

        // Starts from the default base URL, which the custom token file can override.
        domainInfo = new DomainInfo { BaseUrl = "https://app.garlelio.me" };

        // The custom token file wins: when it exists, the subdomain file is ignored even if the
        // custom value is blank.
        if (File.Exists(ApplicationFilesPaths.ACTCustomToken))
        {
            string? customToken = SerializeDeserialize.Deserialize<string>(ApplicationFilesPaths.ACTCustomToken);
            if (!string.IsNullOrWhiteSpace(customToken))
            {
                domainInfo.BaseUrl = customToken;
            }
        }
        else if (File.Exists(ApplicationFilesPaths.ACTSubdomainToken))
        {
            string? customToken = SerializeDeserialize.Deserialize<string>(ApplicationFilesPaths.ACTSubdomainToken);
            if (!string.IsNullOrWhiteSpace(customToken))
            {
                domainInfo.SubdomainName = customToken;
            }
        }

        // Stored even when neither token file exists, so later calls return at the early check.
        _domainInfoHandler.ReplaceDomainInfo(domainInfo);

        // Both token files are removed after the write, whichever of them was used.
        FileUtil.DeleteMultipleFilesIfExist(ApplicationFilesPaths.ACTCustomToken,
            ApplicationFilesPaths.ACTSubdomainToken);
    }

    /// <summary>
    /// Copies the time-tracking fields one to one, except that AutoStartTimer becomes
    /// StartTimerWhenAppStarts and AutoStopTimerShutdown becomes AutoStopTimerShutDown.
    /// </summary>
    private static TimeTrackingSettings ToTimeTrackingSettings(GarlelioSettings garlelioSettings, string userId)
    {
        return new TimeTrackingSettings
        {
            id = IdUtil.GenerateId(),
            UserId = userId,
            IdleDetectionEnabled = garlelioSettings.IdleDetectionEnabled,
            IdleDetectionMinimum = garlelioSettings.IdleDetectionMinimum,
            RemindMeEveryXMinutes = garlelioSettings.RemindMeEveryXMinutes,
            RemindMeOnMonday = garlelioSettings.RemindMeOnMonday,
            RemindMeOnTuesday = garlelioSettings.RemindMeOnTuesday,
            RemindMeOnWednesday = garlelioSettings.RemindMeOnWednesday,
            RemindMeOnThursday = garlelioSettings.RemindMeOnThursday,
            RemindMeOnFriday = garlelioSettings.RemindMeOnFriday,
            RemindMeOnSaturday = garlelioSettings.RemindMeOnSaturday,
            RemindMeOnSunday = garlelioSettings.RemindMeOnSunday,
            IsReminderOn = garlelioSettings.IsReminderOn,
            ShutDownReminderServiceForUpdate = garlelioSettings.ShutDownReminderServiceForUpdate,
            StartRemindingMeAt = garlelioSettings.StartRemindingMeAt,
            StopRemindingMeAt = garlelioSettings.StopRemindingMeAt,
            StartTimerWhenAppStarts = garlelioSettings.AutoStartTimer,
            PomodoroBreakTime = garlelioSettings.PomodoroBreakTime,
            PomodoroTimerEnabled = garlelioSettings.PomodoroTimerEnabled,
            PomodoroTimerTime = garlelioSettings.PomodoroTimerTime,
            AutoStopTimerLock = garlelioSettings.AutoStopTimerLock,
            AutoStopTimerShutDown = garlelioSettings.AutoStopTimerShutdown,
            AutoStopTimerSleep = garlelioSettings.AutoStopTimerSleep
        };
    }

    /// <summary>
    /// Maps general settings; shortcuts are stored as their Text, and a null AppLocation leaves
    /// both coordinates null.
    /// </summary>
    private static GeneralSettings ToGeneralSettings(GarlelioSettings garlelioSettings, string userId)
    {
        GeneralSettings generalSettings = new()
        {
            id = IdUtil.GenerateId(),
            UserId = userId,
            AlwaysOnTop = garlelioSettings.AlwaysOnTop,
            AppBlockingDueTime = garlelioSettings.AppBlockingDueTime,
            ShowHideAppShortcut = garlelioSettings.ShowHideAppShortcut?.Text,
            ChosenTheme = garlelioSettings.ChosenTheme,
            DiscardedScreenshotBanner = garlelioSettings.DiscardedScreenshotBanner,
            ForceOffline = garlelioSettings.ForceOffline,
            IsHideShowShortcutChecked = garlelioSettings.IsHideShowShortcutChecked,
            IsStartStopGarlelioShortcutChecked = garlelioSettings.IsStartStopGarlelioShortcutChecked,
            Language = garlelioSettings.Language,
            StartGarlelioWhenPCStarts = garlelioSettings.IsApplicationAutoStartOn,
            StartStopTimerShortcut = garlelioSettings.StartStopTimerShortcut?.Text,
            AppHeight = garlelioSettings.AppSize.Height,
            AppWidth = garlelioSettings.AppSize.Width,
            AppLocationX = garlelioSettings.AppLocation?.X,
            AppLocationY = garlelioSettings.AppLocation?.Y
        };

        generalSettings.AssignIdIfEmpty();
        return generalSettings;
    }

    /// <summary>
    /// Window size always comes from the new-style settings, and every other auto-tracker field
    /// comes from the legacy row.
    /// </summary>
    private static AutoTrackerSettings ToAutoTrackerSettings(GarlelioSettings garlelioSettings,
        AutoTrackerSettingsOld? autoTrackerSettingsOld, string userId)
    {
        AutoTrackerSettings autoTrackerSettings = new()
        {
            id = IdUtil.GenerateId(),
            UserId = userId,
            AutoTrackerWidth = garlelioSettings.AutotrackerWindowWidth,
            AutoTrackerHeight = garlelioSettings.AutotrackerWindowHeight
        };

        if (autoTrackerSettingsOld == null)
        {
            // Without a legacy row the returned settings keep the type's defaults for all tracking
            // options.
            return autoTrackerSettings;
        }

        autoTrackerSettings.TrackOnMonday = autoTrackerSettingsOld.TrackOnMonday;
        autoTrackerSettings.TrackOnTuesday = autoTrackerSettingsOld.TrackOnTuesday;
        autoTrackerSettings.TrackOnWednesday = autoTrackerSettingsOld.TrackOnWednesday;
        autoTrackerSettings.TrackOnThursday = autoTrackerSettingsOld.TrackOnThursday;
        autoTrackerSettings.TrackOnFriday = autoTrackerSettingsOld.TrackOnFriday;
        autoTrackerSettings.TrackOnSaturday = autoTrackerSettingsOld.TrackOnSaturday;
        autoTrackerSettings.TrackOnSunday = autoTrackerSettingsOld.TrackOnSunday;
        autoTrackerSettings.HideAddedItems = autoTrackerSettingsOld.HideAddedItems;
        autoTrackerSettings.IsAutoStartOn = autoTrackerSettingsOld.IsAutoStartOn;
        autoTrackerSettings.IsGroupViewVisible = autoTrackerSettingsOld.IsGroupViewVisible;
        autoTrackerSettings.GroupByAppAndDescription = autoTrackerSettingsOld.GroupByAppAndDescription;
        autoTrackerSettings.IsStarted = autoTrackerSettingsOld.IsStarted;
        autoTrackerSettings.MinSeconds = autoTrackerSettingsOld.MinSeconds;
        autoTrackerSettings.StartAndStopWithGarlelio = autoTrackerSettingsOld.StartAndStopWithGarlelio;
        autoTrackerSettings.SpecificLoggingHoursAreSet = autoTrackerSettingsOld.SpecificLoggingHoursAreSet;
        autoTrackerSettings.StartAutotrackerAt = autoTrackerSettingsOld.StartAutotrackerAt;
        autoTrackerSettings.StopAutotrackerAt = autoTrackerSettingsOld.StopAutotrackerAt;
        autoTrackerSettings.TrackUrLs = autoTrackerSettingsOld.TrackUrLs;

        return autoTrackerSettings;
    }

    /// <summary>
    /// Converts every stored workspace entry, not only the active one, each with a fresh id.
    /// </summary>
    private static List<LocalWorkspaceSettings> ToLocalWorkspaceSettingsList(GarlelioUserSettings? garlelioUserSettings)
    {
        List<LocalWorkspaceSettings> list = [];

        if (garlelioUserSettings?.WorkspaceSettings is not { Count: > 0 })
        {
            // A null settings object or an empty workspace list gives an empty list, so AddRange
            // inserts nothing.
            return list;
        }

        foreach (GarlelioWorkspaceSettings workspaceSettings in garlelioUserSettings.WorkspaceSettings)
        {
            list.Add(new LocalWorkspaceSettings
            {
                id = IdUtil.GenerateId(),
                WorkspaceId = workspaceSettings.WorkspaceId,
                DefaultProject = workspaceSettings.DefaultProject,
                IsDefaultProjectEnabled = workspaceSettings.IsDefaultProjectEnabled,
                LastUsedEntry = workspaceSettings.LastUsedEntry,
                LastUsedProject = workspaceSettings.LastUsedProject
            });
        }

        return list;
    }

    #endregion
}
