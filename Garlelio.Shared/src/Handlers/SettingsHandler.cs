/*
 * Loads one user's general, time-tracking, auto-tracker and account settings and one workspace's
 * settings from the database, and creates and saves default records for any that are missing. The
 * loaded objects are kept in public properties that callers change in place and write back through
 * the Update methods. Those Update methods, DisableAllSettings and UpdateAllSettings read the
 * properties, so the matching load method must run first. ClearSettings deletes the stored rows
 * but leaves the in-memory objects as they are.
 */
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Model;
using Garlelio.Shared.Model.Config;
using Garlelio.Shared.Model.Setting;
using Garlelio.Shared.Repositories.Base;
using Garlelio.Shared.Extensions;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Garlelio.Shared.Handlers;

public class SettingsHandler(IUserHandler userHandler, IUnitOfWork unitOfWork) : ISettingsHandler
{
    /// <summary>
    /// Each of these properties is assigned only by the load methods in this class, and the Update
    /// methods write back these same instances.
    /// </summary>
    public LocalWorkspaceSettings LocalWorkspaceSettings { get; private set; }
    public GeneralSettings GeneralSettings { get; private set; }
    public TimeTrackingSettings TimeTrackingSettings { get; private set; }
    public AutoTrackerSettings AutoTrackerSettings { get; private set; }
    public LocalAccountSettings LocalAccountSettings { get; private set; }

    public async Task SetDefaultGeneralSettingsAsync()
    {
        try
        {
            using var dbContext = await unitOfWork.CreateDbContextAsync();
            // Every GeneralSettings row is read without tracking and without a user filter, and
            // only the first row is used; the defaults built below stay in memory and are not
            // saved.
            var genSettings = await dbContext.Set<GeneralSettings>().AsNoTracking().ToListAsync();

            if (genSettings is { Count: > 0 })
            {
                GeneralSettings = genSettings[0];
                return;
            }

            GeneralSettings = new()
            {
                DiscardedScreenshotBanner = [],
                AppHeight = 700,
                AppWidth = 400,
                ChosenTheme = "Default"
            };
        }
        catch
        {
            // If we can't read existing settings, initialize with defaults
            GeneralSettings = new GeneralSettings
            {
                DiscardedScreenshotBanner = [],
                AppHeight = 700,
                AppWidth = 400,
                ChosenTheme = "Default"
            };
        }
    }

    /// <summary>
    /// Queries each of the four per-user records, creates and adds defaults for the missing ones,
    /// and saves once at the end. For example, a first run for a new user adds all four records and
    /// calls SaveChangesAsync once.
    /// </summary>
    public async Task LoadLocalUserSettingsAsync(string userId, string workspaceId, ApiCallConfig config)
    {
        using var dbContext = await unitOfWork.CreateDbContextAsync();
        var fromDbAutoTracker = await dbContext.Set<AutoTrackerSettings>().FirstOrDefaultAsync(x => x.UserId == userId);
        var fromDbGeneral = await dbContext.Set<GeneralSettings>().FirstOrDefaultAsync(x => x.UserId == userId);
        var fromDbTimeTracking = await dbContext.Set<TimeTrackingSettings>().FirstOrDefaultAsync(x => x.UserId == userId);
        var fromDbLocalAccount = await dbContext.Set<LocalAccountSettings>().FirstOrDefaultAsync(x => x.UserId == userId);
        var shouldSave = false;
        string[] workingDays = null;

        if (fromDbGeneral == null)
        {
            fromDbGeneral = new GeneralSettings
            {
                id = IdUtil.GenerateId(),
                UserId = userId,
                DiscardedScreenshotBanner = [],
                AppHeight = 700,
                AppWidth = 400,
                ChosenTheme = "Default"
            };
            await dbContext.Set<GeneralSettings>().AddAsync(fromDbGeneral);
            shouldSave = true;
        }

        if (fromDbTimeTracking == null)
        {
            fromDbTimeTracking = new TimeTrackingSettings
            {
                id = IdUtil.GenerateId(),
                UserId = userId,
                IdleDetectionMinimum = 5,
                PomodoroBreakTime = 5,
                PomodoroTimerTime = 25,
                RemindMeEveryXMinutes = 10
            };
            // ConfigureAwait(false) lets the rest of the method, including the later database
            // calls, continue without the captured synchronization context.
            workingDays = await userHandler.GetWorkingDays(userId, workspaceId, config).ConfigureAwait(false);
            fromDbTimeTracking.SetDefaultReminderDays(workingDays);

            await dbContext.Set<TimeTrackingSettings>().AddAsync(fromDbTimeTracking);
            shouldSave = true;
        }

        if (fromDbAutoTracker == null)
        {
            fromDbAutoTracker = new AutoTrackerSettings
            {
                id = IdUtil.GenerateId(),
                UserId = userId,
                MinSeconds = 15,
                IsGroupViewVisible = true,
                TrackUrLs = true
            };
            // The null-coalescing assignment calls the user handler only when the time-tracking
            // branch did not already fetch the days.
            workingDays ??= await userHandler.GetWorkingDays(userId, workspaceId, config).ConfigureAwait(false);
            fromDbAutoTracker.SetDefaultAutoLoggingDays(workingDays);

            await dbContext.Set<AutoTrackerSettings>().AddAsync(fromDbAutoTracker);
            shouldSave = true;
        }

        if (fromDbLocalAccount == null)
        {
            fromDbLocalAccount = new LocalAccountSettings
            {
                id = IdUtil.GenerateId(),
                UserId = userId,
                AutoTimeZone = false
            };
            await dbContext.Set<LocalAccountSettings>().AddAsync(fromDbLocalAccount);
            shouldSave = true;
        }

        // When all four records already exist, nothing is added, so the save is skipped.
        if (shouldSave)
            await dbContext.SaveChangesAsync();

        // The properties are assigned only after a successful save, so a failed save leaves them
        // holding their previous values.
        GeneralSettings = fromDbGeneral;
        TimeTrackingSettings = fromDbTimeTracking;
        AutoTrackerSettings = fromDbAutoTracker;
        LocalAccountSettings = fromDbLocalAccount;
    }

    /// <summary>
    /// A synchronous counterpart keyed by workspace id, not user id; a missing record is created
    /// and saved straight away.
    /// </summary>
    public void LoadLocalWorkspaceSettings(string workspaceId)
    {
        using var dbContext = unitOfWork.CreateDbContext();
        var localsettings = dbContext.Set<LocalWorkspaceSettings>().FirstOrDefault(x => x.WorkspaceId == workspaceId);

        if (localsettings != null)
        {
            LocalWorkspaceSettings = localsettings;
            return;
        }

        // Create new settings
        var settings = new LocalWorkspaceSettings
        {
            id = IdUtil.GenerateId(),
            WorkspaceId = workspaceId,
        };

        dbContext.Set<LocalWorkspaceSettings>().Add(settings);
        // The property is set before SaveChanges, so if the save throws, it still holds the new,
        // unsaved record.
        LocalWorkspaceSettings = settings;
        dbContext.SaveChanges();
    }

    /// <summary>
    /// Each Update method writes back the whole current object through the unit of work's
    /// transaction helper.
    /// </summary>
    public void UpdateAutoTrackerSettings()
    {
        unitOfWork.ExecuteInTransaction(x => x.Update(AutoTrackerSettings));
    }
    public void UpdateGeneralSettings()
    {
        unitOfWork.ExecuteInTransaction(x => x.Update(GeneralSettings));
    }
    public void UpdateTimeTrackingSettings()
    {
        unitOfWork.ExecuteInTransaction(x => x.Update(TimeTrackingSettings));
    }
    public void UpdateLocalWorkspaceSettings()
    {
        unitOfWork.ExecuteInTransaction(x => x.Update(LocalWorkspaceSettings));
    }

    public void UpdateLocalAccountSettings()
    {
        unitOfWork.ExecuteInTransaction(x => x.Update(LocalAccountSettings));
    }

    /// <summary>
    /// Turns off the startup, shortcut, auto-stop, reminder, idle, pomodoro, default-project and
    /// auto-time-zone options in memory, then persists all five records with one UpdateAllSettings
    /// call.
    /// </summary>
    public void DisableAllSettings()
    {
        GeneralSettings.AlwaysOnTop = false;
        GeneralSettings.ForceOffline = false;
        GeneralSettings.IsHideShowShortcutChecked = false;
        GeneralSettings.IsStartStopGarlelioShortcutChecked = false;
        GeneralSettings.StartGarlelioWhenPCStarts = false;
        TimeTrackingSettings.StartTimerWhenAppStarts = false;
        TimeTrackingSettings.AutoStopTimerLock = false;
        TimeTrackingSettings.AutoStopTimerSleep = false;
        TimeTrackingSettings.AutoStopTimerShutDown = false;
        TimeTrackingSettings.IsReminderOn = false;
        TimeTrackingSettings.IdleDetectionEnabled = false;
        TimeTrackingSettings.PomodoroTimerEnabled = false;
        LocalWorkspaceSettings.IsDefaultProjectEnabled = false;
        LocalAccountSettings.AutoTimeZone = false;
        UpdateAllSettings();
    }

    /// <summary>
    /// ExecuteDelete runs bulk deletes in the database without loading entities. Workspace settings
    /// are matched by workspace id and the rest by user id, and the cached properties are not
    /// reset.
    /// </summary>
    public void ClearSettings(string userId, string workspaceId)
    {
        unitOfWork.ExecuteInTransaction(dbContext =>
        {
            dbContext.Set<GeneralSettings>().Where(x => x.UserId == userId).ExecuteDelete();
            dbContext.Set<TimeTrackingSettings>().Where(x => x.UserId == userId).ExecuteDelete();
            dbContext.Set<AutoTrackerSettings>().Where(x => x.UserId == userId).ExecuteDelete();
            dbContext.Set<LocalWorkspaceSettings>().Where(x => x.WorkspaceId == workspaceId).ExecuteDelete();
            dbContext.Set<LocalAccountSettings>().Where(x => x.UserId == userId).ExecuteDelete();
        });
    }

    public void EnsureAutoTimeZoneForAggregateView(Workspace workspace)
    {
        // A null workspace gives a null result, which is not true, so the method returns. It also
        // returns when the account settings have not been loaded or AutoTimeZone is already on, so
        // the write happens only on an actual change.
        if (workspace?.IsAggregateTimeView() != true || LocalAccountSettings == null || LocalAccountSettings.AutoTimeZone)
            return;

        LocalAccountSettings.AutoTimeZone = true;
        UpdateLocalAccountSettings();
    }

    /// <summary>
    /// Writes all five cached objects inside a single transaction call, so a null property from a
    /// skipped load call reaches Update here.
    /// </summary>
    public void UpdateAllSettings()
    {
        unitOfWork.ExecuteInTransaction((x) =>
        {
            x.Update(GeneralSettings);
            x.Update(TimeTrackingSettings);
            x.Update(LocalWorkspaceSettings);
            x.Update(AutoTrackerSettings);
            x.Update(LocalAccountSettings);
        });
    }
}
