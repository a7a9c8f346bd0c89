/*
 * Reacts to real-time socket event names by reconciling the running timer, reloading lists and
 * refreshing or closing open windows. It also holds a few related UI actions. Socket_ListenerAsync
 * takes one message at a time through a semaphore and drops blank messages,
 * "UPDATE_DASHBOARD_TIMERS" and anything that arrives while the machine sleeps. It waits until
 * CanPerformSocketMessageAction allows work, then runs HandleMessageAsync on the UI dispatcher.
 * HandleMessageAsync switches on the exact message name and delegates to server calls, handlers
 * and helpers such as HandleTimeEntryUpdateAsync, HandleWorkspaceSettingsChangedAsync and
 * ReopenDetailsWindowAsync. The other members toggle the compact dashboard, open the auto tracker
 * window, push description edits and log the user out.
 */
using Garlelio.Shared.Enums;
using Garlelio.Shared.Exceptions;
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Handlers;
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Logger;
using Garlelio.Shared.Model;
using Garlelio.Shared.Model.Token;
using Garlelio.Shared.Model.Config;
using RenraNix.DispatcherWrapper;
using RenraNix.Extensions;
using RenraNix.Handlers;
using RenraNix.Helpers;
using RenraNix.Localization;
using RenraNix.ViewData;
using RenraNix.ViewModels.Base;
using RenraNix.ViewModels.Interfaces;
using Microsoft.Toolkit.Uwp.Notifications;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RenraNix.ViewModels
{
    public partial class TimeTrackerViewModel : ViewModelBase, ITimeTrackerViewModel, IAccountSettingsChangedListener
    {
        /// <summary>
        /// Matching is an exact, case-sensitive switch on the message name, and unknown names are
        /// only logged at debug level. Nothing follows the switch, so a `return` inside a case
        /// behaves like `break`. Any exception from a branch is logged together with the message
        /// name and is not rethrown to the listener.
        /// </summary>
        private async Task HandleMessageAsync(string socketMessage)
        {
            try
            {
                GarlelioLogger.AddDebug($"Socket message received: {socketMessage}");

                switch (socketMessage)
                {
                    case "TIME_ENTRY_STARTED":
                        await FetchActiveEntryFromServerAndStartItAsync(true);
                        break;

                    case "TIME_ENTRY_STOPPED":
                        // With no local timer running there is nothing to stop, whichever entry
                        // the server stopped.
                        if (!IsStarted)
                        {
                            return;
                        }

                        // The message does not say which entry stopped, so the server is asked
                        // what is active now.
                        var entryFromServer = await _userHandler.GetActiveEntry(
                            ActiveWorkspace?.id,
                            CurrentUser.id,
                            CreateDefaultApiConfigData(_httpErrorHandler));

                        // If the entry running locally is still the active one on the server, the
                        // stop concerned some other entry and the local timer keeps going.
                        if (entryFromServer != null && entryFromServer.id == CurrentTimeEntry.id)
                        {
                            return;
                        }

                        // Another entry is now running on the server. The stop passes it along and
                        // disables the keep-working and continue idle options, which cannot apply
                        // when the web has already continued another entry.
                        if (entryFromServer != null)
                        {
                            await StopTimerAsync(
                                new StopTimerConfig(true, entryFromServer, false, true, new List<IdleOption>() { IdleOption.IGNORE, IdleOption.DISCARD_CONTINUE }));
                        }
                        else
                        {
                            // Nothing runs on the server any more, so this is a plain stop with no
                            // successor entry and the default idle options.
                            await StopTimerAsync(new StopTimerConfig(true, null, false, true));
                        }

                        break;

                    case "TIME_ENTRY_DELETED":
                        // The check against the running entry happens before the list refresh, so
                        // a deleted running entry is handled before the list changes.
                        await CheckIfRunningEntryIsDiscarded();
                        await RefreshTimeEntriesListAsync(true);
                        break;

                    case "USER_EMAIL_VERIFIED":
                        await RefreshAllAsync(new LoadDataConfig(true, true, false));
                        break;

                    case "USER_EMAIL_CHANGED":
                        // An email change ends the session: the user is logged out and a modal
                        // shows the token-invalid text.
                        await LogoutUserAsync(new BaseModalData(LocalizationStrings.Logout, LocalizationStrings.TokenIsNotValid, LocalizationStrings.Ok, "Garlelio"));
                        break;

                    case "TIME_ENTRY_UPDATED":
                        await HandleTimeEntryUpdateAsync();
                        break;

                    case "TIME_ENTRY_CREATED":
                        await RefreshTimeEntriesListAsync(true);
                        break;

                    case "PROJECT_CREATED":
                    case "PROJECT_UPDATED":
                    case "PROJECT_DELETED":
                    case "TASK_CREATED":
                    case "TASK_UPDATED":
                    case "TASK_DELETED":
                    case "TASK_FAVORITES_UPDATED":
                        // The argument is true only for PROJECT_DELETED. Its case-sensitive Equals
                        // and the ignore-case Equals below give the same result, because the
                        // switch has already matched the exact name.
                        await ProjectsHandler.LoadInitialProjectsAsync(socketMessage.Equals("PROJECT_DELETED"));
                        // Only a project update while the timer runs re-applies the custom field
                        // setup to the running entry.
                        if (socketMessage.Equals("PROJECT_UPDATED", StringComparison.OrdinalIgnoreCase) && IsStarted)
                        {
                            CustomFieldsHandler?.SetupCustomFieldsForEntry(CurrentTimeEntry);
                        }

                        // Entries are reloaded after the projects, and then any open details
                        // window is refreshed with the message name passed along.
                        await LoadTimeEntriesBulkAsync();
                        await _detailsWindowHandler.TryRefreshCurrentlyOpenedDetailsWindowAsync(socketMessage);
                        break;

                    case "PROJECT_FAVORITES_UPDATED":
                        // The favorite-project setup is marshalled through the dispatcher on the
                        // current application.
                        await _dispatcherWrapper.InvokeAsync(Application.Current, ProjectsHandler.SetupFavoriteProjectsAsync);
                        break;

                    case "CLIENT_CREATED":
                    case "CLIENT_UPDATED":
                    case "CLIENT_DELETED":
                        await ClientsHandler.LoadClientsAsync();
                        await _detailsWindowHandler.TryRefreshCurrentlyOpenedDetailsWindowAsync(socketMessage);
                        break;

                    case "TAG_CREATED":
                    case "TAG_UPDATED":
                    case "TAG_DELETED":
                        // For tag changes the entries reload first and the tag list second, and
                        // the details window is refreshed last.
                        await LoadTimeEntriesBulkAsync();
                        await TagsHandler.LoadTagsAsync();

                        await _detailsWindowHandler.TryRefreshCurrentlyOpenedDetailsWindowAsync(socketMessage);
                        break;

                    case "PROFILE_UPDATED":
                    case "USER_SETTINGS_UPDATED":
                        // CloseOtherWindows is false, so open windows survive this refresh. The
                        // auto tracker view model, if one exists, is then told that settings
                        // changed.
                        await RefreshAllAsync(new LoadDataConfig(false, true, false) { CloseOtherWindows = false });
                        AtViewModel?.OnSettingsUpdated();
                        await _detailsWindowHandler.TryRefreshCurrentlyOpenedDetailsWindowAsync(socketMessage);
                        break;

                    case "APPROVAL_REQUEST_APPROVED":
                        // Any open details window is closed before the entry list is reloaded.
                        await GarlelioWindow.CloseRenraNixSafeAsync(GarlelioWindowEnum.DETAILS, GarlelioWindowEnum.DETAILS);
                        await RefreshTimeEntriesListAsync(true);
                        break;

                    case "CUSTOM_FIELD_UPDATED":
                        await CustomFieldsHandler.LoadWorkspaceCustomFieldsFromServerAndSetupRunningEntryAsync(CurrentTimeEntry, ActiveWorkspace, IsStarted, IsOffline);
                        await _detailsWindowHandler.TryRefreshCurrentlyOpenedDetailsWindowAsync(socketMessage);
                        break;

                    case "WORKSPACE_SETTINGS_UPDATED":
                    case "WORKSPACE_SETTINGS_UPDATED_V1":
                        // Both flags are captured before the settings reload so their changes can
                        // be seen afterwards. For example, if manual was enabled and now is not
                        // while a details window is open, that window is closed. Otherwise any
                        // open details window is only refreshed.
                        var manualWasEnabled = ManualEnabled;
                        var breakWasActive = IsBreakModeOn;
                        await HandleWorkspaceSettingsChangedAsync();

                        if (manualWasEnabled != ManualEnabled && GarlelioWindow.DetailsWindow != null)
                        {
                            await GarlelioWindow.CloseRenraNixSafeAsync(GarlelioWindowEnum.DETAILS);
                        }
                        else
                        {
                            await _detailsWindowHandler.TryRefreshCurrentlyOpenedDetailsWindowAsync(socketMessage);
                        }

                        // If break mode was active and the workspace no longer enables it while no
                        // timer runs, the description is restored from the cache for the current
                        // tracking mode.
                        if (!IsStarted && !IsBreakModeEnabled && breakWasActive)
                        {
                            TimeEntryDescription = _descriptionHandler.GetCachedDescription(TimeTrackingMode);
                        }

                        break;

                    case "NEW_NOTIFICATIONS":
                        await RefreshAllAsync(new LoadDataConfig(false, true, false));
                        break;

                    case "TIME_TRACKING_SETTINGS_UPDATED":
                        // The user and the role permissions are reloaded first so the settings
                        // check below reads fresh values.
                        CurrentUser = await _userHandler.GetUser(CreateDefaultApiConfigData(_httpErrorHandler), Jwt.userId);
                        await LoadRolesPermissionsAsync();

                        // While a timer runs on the server the tracking mode is left alone, so the
                        // running entry is not disturbed. The mode change waits for a later
                        // settings message.
                        var isRunning = await _userHandler.IsTimerRunningOnServer(ActiveWorkspace?.id, CurrentUser.id, CreateDefaultApiConfigData(_httpErrorHandler));
                        if (isRunning)
                        {
                            return;
                        }

                        // Otherwise the mode follows the user's timeTrackingManual setting: true
                        // selects MANUAL and false selects TIMER.
                        SetTrackingMode(CurrentUser.settings.timeTrackingManual ? TimeTrackingMode.MANUAL : TimeTrackingMode.TIMER, false, true);

                        break;

                    case "ACTIVE_WORKSPACE_CHANGED":
                        // The membership request passes the access token directly instead of the
                        // default API config used elsewhere in this file.
                        var userMembership = await _userHandler.GetUserMembership(new GarlelioToken() { garlelioAccessToken = Jwt.token }, new ApiCallConfig(string.Empty, string.Empty));

                        // Without membership data nothing is decided and the current workspace
                        // stays.
                        if (userMembership == null)
                        {
                            break;
                        }

                        // The active workspace counts as deleted when no membership detail carries
                        // its workspaceId. Details with a null workspaceDetail are ignored.
                        var isActiveWorkspaceDeleted = !userMembership.workspaceDetails.Any(x => x.workspaceDetail != null && x.workspaceDetail.workspaceId == DomainInfo?.ActiveWorkspaceId);
                        if (!isActiveWorkspaceDeleted)
                        {
                            break;
                        }

                        // An empty detail list always reaches this point, because Any on it is
                        // false. The handler only warns, since there is nothing to switch to.
                        if (userMembership.workspaceDetails.Length == 0)
                        {
                            GarlelioLogger.AddWarning("Active workspace seems to be deleted and there is no others workspaces to switch on");
                            return;
                        }

                        // The user is moved to the first workspace the membership helper reports
                        // as available.
                        var availableWorkspace = userMembership.GetFirstAvailableWorkspaceDetail();
                        await _workspaceHandler.ChangeWorkspaceAsync(new ChangeWorkspaceConfig(availableWorkspace.workspaceId, _httpErrorHandler));
                        break;

                    default:
                        GarlelioLogger.AddDebug($"Socket message {socketMessage} not proceeded");
                        break;
                }
            }
            catch (Exception ex)
            {
                GarlelioLogger.AddError(ex, $"Handling socket message failed for message {socketMessage}.");
            }
        }

        /// <summary>
        /// Tags are reloaded before anything else. If no timer runs, only the entry list is
        /// refreshed. If a timer runs, the server's active entry is copied into CurrentTimeEntry
        /// and then custom fields, project list, details, pomodoro notifications, list and data
        /// manager follow in that order. If the server reports no active entry, the method returns
        /// without changing local state.
        /// </summary>
        private async Task HandleTimeEntryUpdateAsync()
        {
            await TagsHandler.LoadTagsAsync();

            if (IsStarted)
            {
                var activeEntry = await _userHandler.GetActiveEntry(
                    ActiveWorkspace?.id,
                    CurrentUser.id,
                    CreateDefaultApiConfigData(_httpErrorHandler));

                if (activeEntry == null)
                {
                    return;
                }

                // The fields are copied into the existing object so every holder of
                // CurrentTimeEntry sees the update.
                UpdateCurrentTimeEntry(activeEntry);
                CustomFieldsHandler?.SetupCustomFieldsForEntry(CurrentTimeEntry);
                // The entry's project is fetched and added to the global list if it is not there
                // yet, so the details below can resolve it.
                await ProjectsHandler.GetProjectAndAddToGlobalListIfNotExists(CurrentTimeEntry.project?.id);
                UpdateDetailsForEntry(CurrentTimeEntry);
                // The details window is reopened only when it shows this running entry. Windows
                // for other entries stay untouched.
                var isDetailsOpenedFromSocket = DetailsWindowHandler.IsDetailsOpenedForTimeEntry(CurrentTimeEntry?.id);
                if (isDetailsOpenedFromSocket)
                {
                    await ReopenDetailsWindowAsync();
                }

                PomodoroFeature?.HandleNotificationsForTimeEntry(CurrentTimeEntry);
                await LoadTimeEntriesBulkAsync();
                UpdateDataManager(true);
            }
            else
            {
                await RefreshTimeEntriesListAsync(true);
            }
        }

        /// <summary>
        /// Reloads the workspaces and then applies what depends on them: the time zone rule for the
        /// aggregate view, the entries, the manual and break availability checks, the duration
        /// text, the data manager and the screenshot state. It ends with the workspace custom
        /// fields and their setup on the running entry.
        /// </summary>
        private async Task HandleWorkspaceSettingsChangedAsync()
        {
            await LoadWorkspacesAsync(true);
            _settingsHandler.EnsureAutoTimeZoneForAggregateView(ActiveWorkspace);

            await LoadTimeEntriesBulkAsync();

            CheckIfManualModeIsDisabled();
            CheckIfBreakFeatureIsEnabled();

            // The manual duration display resets to a zero span, formatted with the current
            // duration and number formats.
            ManualModeDurationTime = DateTimeUtil.FormatTimeSpan(TimeSpan.Zero, DurationFormat, NumberFormat);
            UpdateDataManager(true);

            _screenshots?.HandleScreenshotsOnStartedChanged(IsStarted);

            // The returned task is discarded, so the custom field load below does not wait for
            // these window refreshes.
            _ = _dispatcherWrapper.InvokeAsync(Application.Current, () =>
            {
                // Either window may be closed, and the `as` casts give null for any other
                // DataContext type. In both cases the refresh call is skipped.
                var autoTrackerViewModel = GarlelioWindow.AutotrackerWindow?.DataContext as IAutoTrackerViewModel;
                autoTrackerViewModel?.RefreshTimeFormat();

                var preferencesViewModel = GarlelioWindow.PreferenceWindow?.DataContext as PreferencesViewModel;
                preferencesViewModel?.RefreshTimeZoneSettingVisibility();
            });

            await CustomFieldsHandler.LoadWorkspaceCustomFieldsFromServerAndSetupRunningEntryAsync(CurrentTimeEntry, ActiveWorkspace, IsStarted, IsOffline);
        }

        /// <summary>
        /// Runs on the dispatcher because it creates or changes a window. If no auto tracker window
        /// exists, one is built and shown, and its view model is adopted when AtViewModel is still
        /// unset. An existing window is restored from minimized and activated instead of being
        /// duplicated.
        /// </summary>
        private Task OpenAutoTrackerWindowAsync()
        {
            return _dispatcherWrapper.InvokeAsync(Application.Current, () =>
            {
                var autoTrackerWindow = GarlelioWindow.AutotrackerWindow;

                if (autoTrackerWindow == null)
                {
                    var newAutotrackerWindow = new View.AutoTrackerView(
                        this,
                        AtViewModel,
                        _settingsHandler,
                        _autoTrackerDataBaseHandler,
                        _autoTrackerHandler,
                        _autoLoggingHandler,
                        _detailsWindowHandler,
                        _dataAnalyticsHandler,
                        _dispatcherWrapper
                        );

                    if (AtViewModel == null)
                    {
                        AtViewModel = newAutotrackerWindow.AutoTrackerViewModel;
                    }

                    newAutotrackerWindow.Show();
                }
                else
                {
                    if (autoTrackerWindow.WindowState == WindowState.Minimized)
                    {
                        autoTrackerWindow.WindowState = WindowState.Normal;
                    }

                    autoTrackerWindow.Activate();
                }
            });
        }

        /// <summary>
        /// Reopens the details window for CurrentTimeEntry so it shows the refreshed data, and does
        /// nothing if no details window is open.
        /// </summary>
        private async Task ReopenDetailsWindowAsync()
        {
            var detailsWindow = GarlelioWindow.DetailsWindow;

            if (detailsWindow == null)
            {
                return;
            }

            // The input data is read before closing, because the window and its view model are no
            // longer available afterwards.
            var previousInputData = detailsWindow.DetailsViewModel?.InputData;
            await GarlelioWindow.CloseRenraNixSafeAsync(GarlelioWindowEnum.DETAILS);

            if (previousInputData == null)
            {
                // Without earlier input data, both save flags default to true.
                await _detailsWindowHandler.HandleDetailsWindowForExistingEntryAsync(CurrentTimeEntry, true, true);
                return;
            }

            // Otherwise the reopened window keeps the previous send-on-save and save-validation
            // settings.
            await _detailsWindowHandler.HandleDetailsWindowForExistingEntryAsync(CurrentTimeEntry, previousInputData.SendTimeEntryToServerOnSave, previousInputData.SaveButtonValidationEnabled);
        }

        /// <summary>
        /// The semaphore makes each message wait until the previous one has been handled, and the
        /// finally block releases it on every path, including the early return.
        /// </summary>
        private async Task Socket_ListenerAsync(string msg)
        {
            try
            {
                await _socketMessageSemaphore?.WaitAsync();

                if (string.IsNullOrWhiteSpace(msg) || msg.Equals("UPDATE_DASHBOARD_TIMERS") || IsMachineInSleep)
                {
                    return;
                }

                // Waits while CanPerformSocketMessageAction returns false, so messages are held
                // back instead of dropped while actions are not allowed.
                await TaskUtil.WaitWhile(() => !CanPerformSocketMessageAction());

                // The handler runs through the dispatcher because it changes bound properties and
                // windows.
                await _dispatcherWrapper.InvokeAsync(Application.Current, async () => await HandleMessageAsync(msg));
            }
            catch (Exception ex)
            {
                GarlelioLogger.AddError(ex);
            }
            finally
            {
                _socketMessageSemaphore?.ReleaseSafe();
            }
        }

        /// <summary>
        /// Toggles between the full dashboard and a 48-pixel strip, and returns at once if the time
        /// tracker window is not open.
        /// </summary>
        private Task SwitchToLightDashboardAsync()
        {
            var currentlyOpenWindow = GarlelioWindow.TimeTrackerWindow;

            if (currentlyOpenWindow == null)
            {
                return Task.CompletedTask;
            }

            return _dispatcherWrapper.InvokeAsync(Application.Current, () =>
            {
                // Any value other than true takes the expand branch.
                if (CompleteDashboardVisible == true)
                {
                    if (WindowState == WindowState.Maximized)
                    {
                        WindowState = WindowState.Normal;
                    }

                    CompleteDashboardVisible = false;
                    // The current height is remembered for the expand step. A height under 30 is
                    // stored as 700: a window 25 high would later restore to 700, and one 650 high
                    // restores to 650.
                    _oldHeight = currentlyOpenWindow.Height < 30 ? 700 : currentlyOpenWindow.Height;
                    currentlyOpenWindow.MaxHeight = 48;
                    currentlyOpenWindow.MinHeight = 48;
                    currentlyOpenWindow.Height = 48;
                    TimerModeToggleStackOrientation = Orientation.Horizontal;
                    currentlyOpenWindow.EnableDisableMaximizeFunctionality(false);
                    TimerControlsBorderStyle = (Style)Application.Current.Resources["MiniTimerControlsBorderStyle"];
                }
                else
                {
                    CompleteDashboardVisible = true;
                    currentlyOpenWindow.MaxHeight = Double.PositiveInfinity;
                    currentlyOpenWindow.MinHeight = 500;
                    // The restored height is clamped to at least 500. A remembered 300 becomes
                    // 500, while 700 stays 700 because MaxHeight is now infinite.
                    currentlyOpenWindow.Height = Math.Clamp(_oldHeight, currentlyOpenWindow.MinHeight, currentlyOpenWindow.MaxHeight);
                    TimerModeToggleStackOrientation = Orientation.Vertical;

                    var currentMonitor = GarlelioWindow.GetWorkingAreaOfCurrentScreen(currentlyOpenWindow);
                    // The overflow test uses the remembered height, but the shift uses the clamped
                    // height. With Top 600, height 700 and a working-area bottom of 1040, the
                    // shift is 260 and Top becomes 340.
                    if (currentlyOpenWindow.Top + _oldHeight > currentMonitor.Bottom)
                    {
                        var subtract = currentlyOpenWindow.Top + currentlyOpenWindow.Height - currentMonitor.Bottom;
                        // If the shift would push the window above the working area, it is pinned
                        // 2 pixels below the top instead.
                        if (currentlyOpenWindow.Top - subtract <= currentMonitor.Top)
                        {
                            currentlyOpenWindow.Top = currentMonitor.Top + 2;
                        }
                        else
                        {
                            currentlyOpenWindow.Top -= subtract;
                        }
                    }

                    currentlyOpenWindow.EnableDisableMaximizeFunctionality(true);
                    TimerControlsBorderStyle = (Style)Application.Current.Resources["DefaultTimerControlsBorderStyle"];
                }

                // ScreenshotBannerVisible is raised in both branches after the dashboard mode has
                // changed.
                OnPropertyChanged(nameof(ScreenshotBannerVisible));
            });
        }

        /// <summary>
        /// Copies the fetched values into the existing CurrentTimeEntry field by field instead of
        /// replacing the object. The tag and custom field lists are copied into new lists and kept
        /// unchanged when the source value is null. A null timeInterval keeps the current interval
        /// and logs a warning. Tags from the entry are merged into the global list, and the
        /// description binding is notified.
        /// </summary>
        private void UpdateCurrentTimeEntry(TimeEntry timeEntryCloned)
        {
            CurrentTimeEntry.billable = timeEntryCloned.billable;
            CurrentTimeEntry.description = timeEntryCloned.description;
            CurrentTimeEntry.isLocked = timeEntryCloned.isLocked;
            CurrentTimeEntry.id = timeEntryCloned.id;
            CurrentTimeEntry.SetProject(timeEntryCloned.project);
            CurrentTimeEntry.type = timeEntryCloned.type;
            CurrentTimeEntry.approvalRequestId = timeEntryCloned.approvalRequestId;

            if (timeEntryCloned.tags != null)
            {
                CurrentTimeEntry.tags = timeEntryCloned.tags.ToList();
            }

            CurrentTimeEntry.task = timeEntryCloned.task;

            if (timeEntryCloned.timeInterval != null)
            {
                CurrentTimeEntry.timeInterval = new TimeInterval(timeEntryCloned.timeInterval);
            }
            else
            {
                GarlelioLogger.AddWarning($"Time entry fetched from the server has timeInterval null (Id:{timeEntryCloned?.id}, Description:{timeEntryCloned?.description})");
            }

            if (timeEntryCloned.customFieldValues != null)
            {
                CurrentTimeEntry.customFieldValues = timeEntryCloned.customFieldValues.ToList();
            }

            TagsHandler.AddTagsFromEntryToGlobalTagsList(timeEntryCloned);
            OnPropertyChanged(nameof(TimeEntryDescription));
        }

        /// <summary>
        /// Opens the help page through the shell, so the default handler for the address is used. A
        /// failure to start it is only logged.
        /// </summary>
        public static void GarlelioHelpMenu()
        {
            try
            {
                var uriString = @"https://garlelio.me/help";
                var processStartInfo = new System.Diagnostics.ProcessStartInfo
                {
                    FileName = uriString,
                    UseShellExecute = true
                };

                System.Diagnostics.Process.Start(processStartInfo);
            }
            catch (Exception exception)
            {
                GarlelioLogger.AddError(exception);
            }
        }

        /// <summary>
        /// Ignores focus changes from anything other than a ComboBox.
        /// </summary>
        public async Task ComboBoxDescriptionPreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (sender is not ComboBox descriptionCombobox)
            {
                return;
            }

            // A pending selection change is consumed here: the flag is reset and this one focus
            // loss is skipped, so the description that selection already sent is not sent again.
            if (descriptionCombobox.IsFocused || _descriptionSelectionChange)
            {
                _descriptionSelectionChange = false;
                return;
            }

            await TryUpdateDescriptionAsync();
        }

        /// <summary>
        /// Returns true only when the description was sent. It returns false offline, without a
        /// running timer, or on any failure. A null description is sent as an empty string.
        /// HttpWrapperException is not logged here, while other exceptions are.
        /// </summary>
        public async Task<bool> TryUpdateDescriptionAsync()
        {
            try
            {
                if (IsOffline || !IsStarted)
                {
                    return false;
                }

                var timeEntryToUpdate = new TimeEntryDescriptionUpdate()
                {
                    description = CurrentTimeEntry.description ?? string.Empty
                };

                await _userHandler.UpdateTimeEntryDescription(
                    ActiveWorkspace?.id,
                    CurrentTimeEntry.id,
                    timeEntryToUpdate,
                    CreateDefaultApiConfigData(_httpErrorHandler));
                return true;
            }
            catch (Exception ex)
            {
                if (ex is not HttpWrapperException)
                {
                    GarlelioLogger.AddError(ex, $"Update description failed for description {CurrentTimeEntry?.description ?? string.Empty}");
                }

                return false;
            }
        }

        /// <summary>
        /// Applies a picked search result. The copy with a zero-length interval at the current UTC
        /// time is created before CurrentTimeEntry is changed.
        /// </summary>
        public async Task ComboBoxDescriptionSelectionChangedAsync(object selectedItem)
        {
            try
            {
                if (selectedItem is not TimeEntrySearchResult timeEntrySearchResult)
                {
                    GarlelioLogger.AddWarning($"{nameof(ComboBoxDescriptionSelectionChangedAsync)}: selected item is not proper TimeEntrySearchResult type.");
                    return;
                }

                var now = DateTimeUtil.CurrentUtcTime;
                var timeEntryToUse = new TimeEntry(CurrentTimeEntry)
                {
                    timeInterval = new TimeInterval()
                    {
                        start = now,
                        end = now,
                    },
                };

                // In manual mode only the copy is filled and it opens as a new entry in the
                // details window, so CurrentTimeEntry is not touched.
                if (TimeTrackingMode == TimeTrackingMode.MANUAL)
                {
                    TimeEntryHandler.SetupTimeEntryFromSearchResult(timeEntryToUse, timeEntrySearchResult, ProjectsHandler.Projects);
                    await _detailsWindowHandler.HandleDetailsWindowForNewEntryFromSearchResultAsync(timeEntryToUse);
                    return;
                }

                TimeEntryHandler.SetupTimeEntryFromSearchResult(CurrentTimeEntry, timeEntrySearchResult, ProjectsHandler.Projects);
                UpdateDetailsForEntry(CurrentTimeEntry);

                // In timer mode with nothing running, picking a result starts the timer with the
                // prefilled entry.
                if (!IsStarted)
                {
                    await StartTimerAsync(new StartTimerConfig(TimeTrackingMode.GetTimerType()));
                    return;
                }

                if (!IsOffline)
                {
                    // While running and online, the server gets an update built from the copy and
                    // the updated CurrentTimeEntry. Offline, only the local entry changes.
                    await _userHandler.UpdateRunningEntryBySelectionChange(ActiveWorkspace.id, RenraNix.Handlers.TimeEntryHandler.CreateTimeEntryUpdate(timeEntryToUse, CurrentTimeEntry), CreateDefaultApiConfigData(_httpErrorHandler));
                }

                // The flag makes the next focus loss skip its description update. It is also set
                // on failure, but not on the manual or start paths.
                _descriptionSelectionChange = true;
            }
            catch (Exception e)
            {
                _descriptionSelectionChange = true;
                if (e is not HttpWrapperException)
                {
                    GarlelioLogger.AddError(e);
                }
            }
        }

        /// <summary>
        /// Runs on the dispatcher. _loggingOutInProgress turns away repeated calls while a logout
        /// is in progress and is cleared in finally. The steps are: delete the token through the
        /// API, close the auto tracker, show the optional modal, wait for all modals, remove the
        /// locally stored token, data, domain info and boot data, then start a new instance and
        /// shut down. callerMember only goes into the log.
        /// </summary>
        public async Task LogoutUserAsync(BaseModalData infoModalData = null, [System.Runtime.CompilerServices.CallerMemberName] string callerMember = null)
        {
            await _dispatcherWrapper.InvokeAsync(Application.Current, async () =>
            {

                if (_loggingOutInProgress)
                {
                    return;
                }

                try
                {
                    _loggingOutInProgress = true;
                    await _userHandler.DeleteTokenAsync(CreateDefaultApiConfigData(), Jwt);
                    await GarlelioWindow.CloseRenraNixSafeAsync(GarlelioWindowEnum.AUTO_TRACKER);

                    if (infoModalData != null)
                    {
                        await GarlelioWindow.ForceInfoModalAsync(GarlelioWindow.TimeTrackerWindow, infoModalData, waitFrequencyMiliseconds: 1000);
                    }

                    // Cleanup waits until no modal is active, so a shown logout message is not cut
                    // off by the shutdown.
                    await GarlelioWindow.WaitWhileAnyModalIsActive(1000);

                    GarlelioLogger.AddInfo($"Logging user out. Called from:{callerMember};Logout modal displayed:{infoModalData != null}.");
                    _tokenHandler?.RemoveToken();
                    _localDataHandler?.RemoveDataContainer();
                    _domainInfoHandler?.RemoveDomainInfo();
                    _bootHandler?.RemoveBoot();

                    // A new process of the executable starts from the application directory before
                    // this instance shuts down.
                    System.Diagnostics.Process.Start(AppDomain.CurrentDomain.BaseDirectory + $"\\RenraNix.exe");

                    if (CurrentUser != null)
                    {
                        // Settings are saved only when a user is loaded.
                        _settingsHandler.UpdateAllSettings();
                    }

                    Application.Current.Shutdown();
                }
                finally
                {
                    _loggingOutInProgress = false;
                }

            });
        }
    }
}
