/*
 * Loads the signed-in user's data from the server into the time tracker, and resumes earlier time
 * entries as new running ones. AssignDataFromServerAsync hands off to OnGetUserOnStartError, which
 * fetches the user first. It then opens the socket and loads workspaces in parallel, syncs the
 * workspace time zone and pushes offline entries when needed. Last, it loads roles, time entries,
 * custom fields and paid-plan status in parallel. ContinueTimeEntryAsync finds an entry by id,
 * clears its approval link, and either stops the running timer with that entry or starts a copy of
 * it.
 */
using Garlelio.Shared.Enums;
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Handlers;
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Logger;
using Garlelio.Shared.Model;
using Garlelio.Shared.Model.Base;
using Garlelio.Shared.Model.Config;
using RenraNix.Commands;
using RenraNix.DispatcherWrapper;
using RenraNix.Handlers;
using RenraNix.Handlers.Interfaces;
using RenraNix.Helpers;
using RenraNix.Localization;
using RenraNix.View;
using RenraNix.View.Modals;
using RenraNix.ViewModels.Base;
using RenraNix.ViewModels.Interfaces;
using HtmlAgilityPack;
using Microsoft.AppCenter.Analytics;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Toolkit.Uwp.Notifications;
using Microsoft.Win32;
using NodaTime;
using NodaTime.Text;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using MenuItem = System.Windows.Controls.MenuItem;
using MessageBox = System.Windows.MessageBox;
using Window = System.Windows.Window;

namespace RenraNix.ViewModels;

public partial class TimeTrackerViewModel : ViewModelBase, ITimeTrackerViewModel, IAccountSettingsChangedListener
{
    /// <summary>
    /// Passes no start action; with the default false, offline entries sync only when local data
    /// reports unsaved ones.
    /// </summary>
    public Task AssignDataFromServerAsync(bool syncOfflineEntries = false) => OnGetUserOnStartError(null, syncOfflineEntries);

    public async Task OnGetUserOnStartError(Action startAction, bool syncOfflineEntries)
    {
        // The user fetch receives the shared HTTP error handler, unlike the later time-zone call,
        // which gets a default config without it.
        CurrentUser = await _userHandler.GetUser(CreateDefaultApiConfigData(httpErrorHandler: _httpErrorHandler), Jwt.userId).ConfigureAwait(false);

        // When the account is flagged as unverified, local database data is loaded, but execution
        // still goes on to the null check below.
        if (IsAccountNotVerifiedError)
        {
            await AssignDataFromLocalDataBaseAsync().ConfigureAwait(false);
        }

        // A null user aborts startup: the cursor override is cleared on the UI thread without
        // waiting, the regional server flag is set and the exception reaches the caller.
        if (CurrentUser is null)
        {
            _dispatcherWrapper.InvokeAsync(System.Windows.Application.Current, () => Mouse.OverrideCursor = null);
            IsRegionalServerEnabled = true;

            throw new Exception("Garlelio is failed to start. There is a problem of retrieving data from the server. " +
                                "Please contact our support team.");
        }

        // A socket is created only when none exists, so repeated calls reuse it; the workspace
        // load runs at the same time.
        var taskArray = new[]
        {
            Socket is null ? InitializeSocketAsync() : Task.CompletedTask,
            LoadWorkspacesAsync(true)
        };

        await Task.WhenAll(taskArray).ConfigureAwait(false);

        // Must run after the workspace load above, because it reads ActiveWorkspace.
        await _timeZoneSyncHandler.CheckAndSyncWorkspaceTimeZoneAsync(CurrentUser, ActiveWorkspace, forceLocalTimeZone: false, apiConfig: CreateDefaultApiConfigData())
                                  .ConfigureAwait(false);

        // Offline entries are pushed before time entries are reloaded; if local data is missing,
        // the null-conditional chain treats it as having no unsaved entries.
        if (syncOfflineEntries || _localDataHandler?.DataContainer?.Data?.HasUnsavedTimeEntries() == true)
        {
            await SyncOfflineEntitiesAsync().ConfigureAwait(false);
        }

        // Custom fields load only for pro-plan workspaces. The four tasks run concurrently, and
        // any failure is raised by WhenAll after all of them finish.
        var taskArray2 = new[]
        {
            LoadRolesPermissionsAsync(),
            LoadTimeEntriesBulkAsync(),
            ActiveWorkspace.IsOnProPlan() ? CustomFieldsHandler.LoadWorkspaceCustomFieldsFromServerAsync() : Task.CompletedTask,
            CheckIfUserHasEverBeenOnPaidPlanAsync()
        };

        await Task.WhenAll(taskArray2).ConfigureAwait(false);
    }

    public async Task ContinueTimeEntryAsync(string timeEntryId, bool stopRunningEntryFirst)
    {
        // The analytics event is sent on the thread pool and not awaited, so its failures never
        // reach the catch below.
        _ = Task.Run(() =>
        {
            _dataAnalyticsHandler.SaveSingleDataAnalytics("Time Tracker", "Continue Time Entry", "Time Entry > Continue");
        });

        try
        {
            var timeEntry = await RenraNix.Handlers.TimeEntryHandler.GetTimeEntryForContinueByIdAsync(timeEntryId, _localDataHandler.DataContainer.Data,
                                                                              CurrentUser, ActiveWorkspace, ProjectsHandler);

            // If the id is not found, a warning is logged with the state of the local data and
            // nothing is started.
            if (timeEntry is null)
            {
                GarlelioLogger.AddWarning($"Cannot continue entry as entry with id {timeEntryId} is not found " +
                                          $"in timeEntries list. Data is null {_localDataHandler.DataContainer?.Data == null}; " +
                                          $"Data.timeEntriesList.Count {_localDataHandler.DataContainer?.Data?.timeEntriesList?.Count}");
                return;
            }

            // The approval request id is cleared on the found entry before the copy below is made
            // from it.
            if (!string.IsNullOrEmpty(timeEntry.approvalRequestId))
            {
                timeEntry.approvalRequestId = string.Empty;
            }

            // When a timer is running and stopping was requested, only StopTimerAsync runs, with
            // the entry passed in its config; this method then returns without starting anything
            // itself.
            if (IsStarted && stopRunningEntryFirst)
            {
                await StopTimerAsync(new StopTimerConfig(fromSocket: false, timeEntry));
                return;
            }

            // An empty id and the CONTINUE action mark the copy as a new entry rather than an edit
            // of the old one.
            var newEntry = new TimeEntry(timeEntry) { id = string.Empty, EntryAction = EntryAction.CONTINUE };

            // A break timer is used when break mode is on and the source is not itself a break
            // entry but is registered as a pomodoro break entry. In every other case the timer
            // type comes from the entry.
            if (IsBreakModeEnabled &&
                !timeEntry.IsBreakEntry() &&
                _pomodoroBreakEntriesHandler.IsPomodoroBreakEntry(timeEntryId))
            {
                await StartTimerAsync(new StartTimerConfig(TimerType.BREAK, false, newEntry, null, false, false, newEntry.type, default(TimeTrackingMode)));
            }
            else
            {
                await StartTimerAsync(new StartTimerConfig(timeEntry.GetTimerType(IsBreakModeEnabled, _pomodoroBreakEntriesHandler), timeEntryToStart: newEntry));
            }
        }
        catch (Exception e)
        {
            // Exceptions are logged with workspace, data, token, socket and user context and then
            // swallowed, so callers never see the failure.
            GarlelioLogger.AddError(e, $"ContinueTimeEntryAsync failed: ActiveWS:{ActiveWorkspace?.name}; ActiveWS settings is null:{ActiveWorkspace?.workspaceSettings == null}; " +
                                       $"Data is null: {_localDataHandler.DataContainer?.Data == null} " +
                                       $"TokenExists: {Jwt != null && !string.IsNullOrEmpty(Jwt.token)}; Socket exists: {Socket != null}; " +
                                       $"User exists: {CurrentUser != null}; Subdomain:{DomainInfo?.SubdomainName}");
        }
    }
}
