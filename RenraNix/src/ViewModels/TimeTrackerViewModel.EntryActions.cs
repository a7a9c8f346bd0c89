/*
 * Implements the time tracker's actions on time entries, plus window, settings and shutdown work.
 * Delete, discard and duplicate each ask for confirmation or validate first, then change the local
 * data container and show a five-second snackbar whose undo command receives the affected entries.
 * The list of past entries is paged: a page counter is reset by a full list refresh and advanced
 * by each load-more. Refreshes and timer starts share CurrentTimeEntry, the clock and IsStarted,
 * so a running entry found or started always restarts the clock, and a failure clears the entry
 * and stops it.
 */
using Garlelio.Shared;
using Garlelio.Shared.Enums;
using Garlelio.Shared.EventArguments;
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Handlers;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Logger;
using Garlelio.Shared.Model;
using Garlelio.Shared.Model.Base;
using RenraNix.ViewModels.Base;
using Garlelio.Shared.Model.Config;
using RenraNix.Controls.Snackbar;
using RenraNix.DispatcherWrapper;
using RenraNix.Extensions;
using RenraNix.Handlers;
using RenraNix.Helpers;
using RenraNix.Localization;
using RenraNix.View;
using RenraNix.View.Modals;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RenraNix.ViewModels
{
    public partial class TimeTrackerViewModel : RenraNix.ViewModels.Base.ViewModelBase, RenraNix.ViewModels.Interfaces.ITimeTrackerViewModel, RenraNix.ViewModels.Interfaces.IViewModelBase, IDisposable, RenraNix.ViewModels.Interfaces.IAccountSettingsChangedListener
    {
        /// <summary>
        /// Returns true only when entries were deleted and the deletion was not undone before the
        /// snackbar closed. entryIds is a pipe-separated string of ids.
        /// </summary>
        public async Task<bool> DeleteAsync(object entryIds, System.Windows.Window ownerForConfirmModal)
        {
            if (string.IsNullOrEmpty(entryIds?.ToString()))
                return false;

            try
            {
                // For example, "a|b|c" yields three ids and the plural question formatted with 3,
                // while "a" yields one id and the singular question.
                var entryIdsToBeDeleted = entryIds.ToString().Split('|');
                string deleteMessage = entryIdsToBeDeleted != null && entryIdsToBeDeleted.Length > 1 
                    ? string.Format(LocalizationStrings.DeleteQuestionPlural, entryIdsToBeDeleted.Length)
                    : LocalizationStrings.DeleteQuestion;

                var confirmModal = new InfoModal(LocalizationStrings.DeleteTitle, deleteMessage, LocalizationStrings.Delete, "Garlelio", true)
                {
                    Owner = ownerForConfirmModal,
                    ViewModel = { OkButtonStyle = ResourcesHelper.GetResource<System.Windows.Style>("RedButton") }
                };

                var confirmModalResult = await confirmModal.ShowModalAsync();

                if (confirmModalResult.Cancelled || confirmModalResult.Result == false)
                    return false;

                var deletedEntries = new List<TimeEntry>();

                // The wait cursor is set through the dispatcher because Mouse.OverrideCursor
                // belongs to the UI thread and this method may continue off it after an await.
                _dispatcherWrapper.Invoke(System.Windows.Application.Current, () =>
                {
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                });

                // DeleteTimeEntriesAsync fills deletedEntries, which later feeds both the undo
                // arguments and the clean-up below.
                await TimeEntryHandler.DeleteTimeEntriesAsync(entryIdsToBeDeleted, deletedEntries);

                // Details and project editor windows are closed because they may still show a
                // deleted entry.
                await GarlelioWindow.CloseRenraNixSafeAsync(GarlelioWindowEnum.DETAILS, GarlelioWindowEnum.PROJECT_EDITOR);

                UpdateDataManager(renderEntries: true);
                SetLoadMoreVisible();

                CheckNoEntries();

                _dispatcherWrapper.Invoke(System.Windows.Application.Current, () =>
                {
                    System.Windows.Input.Mouse.OverrideCursor = null;
                });

                // The message counts entries actually deleted, not ids requested.
                string message = deletedEntries != null && deletedEntries.Count > 1 ? LocalizationStrings.EntriesDeleted : LocalizationStrings.EntryDeleted;
                // Awaiting the snackbar holds the rest of the method until it closes or is
                // replaced, at most the five-second timeout.
                var snackbarResult = await GarlelioWindow.TimeTrackerWindow.snackbar.ShowSnackbarAsync(new SnackbarData(message, LocalizationStrings.Undo, UndoCommand, new UndoEventArgs(EntryAction.DELETE, deletedEntries), TimeSpan.FromSeconds(5)));

                if (snackbarResult.ClosedReason == SnackbarClosedReason.SnackbarReplaced)
                {
                    // A replacement snackbar carrying the restored message means undo ran, so the
                    // deletion is reported as not done and the clean-up below is skipped.
                    if (snackbarResult.NewSnackbarData?.Message == LocalizationStrings.EntryRestored)
                    {
                        return false;
                    }
                }

                if(deletedEntries != null && deletedEntries.Count > 0)
                {
                    // Error records are removed only for entries flagged with missing required
                    // fields; the flag is cleared only when the removal reports at least one
                    // record removed.
                    for (int i = 0; i < deletedEntries.Count; i++)
                    {
                        if (deletedEntries[i].HasMissingRequiredFields) 
                        { 
                            if(_localDataHandler.RemoveErrorEntry(deletedEntries[i].id) > 0)
                            {
                                deletedEntries[i].HasMissingRequiredFields = false;
                            }
                        }
                    }

                    // Pomodoro break records for the deleted ids are dropped; nothing happens when
                    // no pomodoro handler exists.
                    _pomodoroBreakEntriesHandler?.RemovePomodoroBreakEntry(deletedEntries.Select(x => x.id).ToArray());
                }

                return true;
            }
            catch (Exception ex)
            {
                GarlelioLogger.AddError(ex);
                return false;
            }
            finally
            {
                // Resets the cursor on every exit path, including the cancel returns and
                // exceptions, since the reset inside the try is skipped when an earlier step
                // throws.
                _dispatcherWrapper.Invoke(System.Windows.Application.Current, () =>
                {
                    System.Windows.Input.Mouse.OverrideCursor = null;
                });
            }
        }

        /// <summary>
        /// Discards the running entry after confirmation and offers undo through the snackbar.
        /// </summary>
        public async Task DiscardAsync(System.Windows.Window discardModalOwner, string discardMessage)
        {
            Task.Run(() => _dataAnalyticsHandler.SaveSingleDataAnalytics("Time Tracker", "Discard Time Entry", "Time Tracker > Discard"));

            var confirmModalResult = await new InfoModal(LocalizationStrings.DiscardTitle, discardMessage, LocalizationStrings.Discard, "Garlelio", true)
            {
                Owner = discardModalOwner
            }.ShowModalAsync();

            if (confirmModalResult.Cancelled || confirmModalResult.Result == false)
                return;

            // The copy is taken before the entry is discarded so undo has the entry's original
            // data.
            var discardedEntries = new List<TimeEntry> { new TimeEntry(CurrentTimeEntry) };
            // Read before the discard and clear steps so the break-mode decision below uses the
            // discarded entry.
            var isDiscardedTimeEntryBreak = CurrentTimeEntry.IsBreakEntry();

            await DiscardStartedTimeEntryAsync();
            ClearCurrentTimeEntryAndStopTimer();
            CheckIfBreakFeatureIsEnabled();

            // Idle detection restarts because no entry is running any more.
            IdleDetector?.Reset();

            // If a break was discarded while break mode is enabled, the tracker returns to break
            // mode.
            if (isDiscardedTimeEntryBreak && IsBreakModeEnabled)
            {
                SetTrackingMode(TimeTrackingMode.BREAK);
            }

            OnPropertyChanged(nameof(DescriptionWatermark));

            await GarlelioWindow.CloseRenraNixSafeAsync(GarlelioWindowEnum.DETAILS);

            GarlelioWindow.TimeTrackerWindow.snackbar.ShowSnackbar(new SnackbarData(LocalizationStrings.TimerCancelled, LocalizationStrings.Undo, UndoCommand, new UndoEventArgs(EntryAction.DISCARD, discardedEntries), TimeSpan.FromSeconds(5)));

            // Subscribers receive CurrentTimeEntry as it stands after the clear, not the snapshot
            // kept for undo.
            EntryDiscarded?.Invoke(CurrentTimeEntry);
        }

        /// <summary>
        /// Every step is inside one try, so an exception stops the remaining steps and is only
        /// logged.
        /// </summary>
        public void Dispose()
        {
            try
            {
                _clock.Stop();

                _connectionRecoveryTimer.Dispose();

                _tokenHandler.StopRefreshTokenTimer();
                _socketService.DisposeSocketAsync();

                // Settings are written back only when a user is logged in.
                if (CurrentUser != null)
                    _settingsHandler.UpdateAllSettings();

                // Static system events hold references to their handlers, so they are removed here
                // to stop callbacks to a disposed view model.
                Windows.Networking.Connectivity.NetworkInformation.NetworkStatusChanged -= NetworkInformation_NetworkStatusChanged;
                Microsoft.Win32.SystemEvents.SessionSwitch -= SystemEvents_SessionSwitch;
                Microsoft.Win32.SystemEvents.PowerModeChanged -= SystemEvents_PowerModeChanged;
                Microsoft.Win32.SystemEvents.TimeChanged -= SystemEvents_TimeChanged;
                System.Windows.Application.Current.SessionEnding -= Current_SessionEnding;

                _themeHandler.ThemeHasChanged -= ThemeChanged;
                IdleDetector?.StopIdleTimer();

                _localDataHandler.UpdateDataContainer();

                ShutdownBlockReasonDestroy(App.MainWindowHandle);
            }
            catch (Exception ex)
            {
                GarlelioLogger.AddError(ex);
            }
        }

        /// <summary>
        /// Clones a stored entry as a new entry; entryId is matched against ids by its string form,
        /// and an unknown id does nothing.
        /// </summary>
        public async Task DuplicateAsync(object entryId, System.Windows.Window ownerForConfirmModal)
        {
            try
            {
                var timeEntry = _localDataHandler.DataContainer.Data.timeEntriesList?.FirstOrDefault(t => t.id == entryId?.ToString());

                if (timeEntry == null)
                    return;

                // An entry that fails validation or lacks required workspace custom fields is not
                // copied; the user is told and the method ends.
                if (!ValidateTimeEntry(timeEntry) || timeEntry.RequiredCustomFieldAreEmpty(CustomFieldsHandler.WorkspaceCustomFields))
                {
                    var dialogResult = await new InfoModal(LocalizationStrings.Duplicate, LocalizationStrings.PleaseFillOutAllRequiredFields, "Ok", "Garlelio")
                    {
                        Owner = ownerForConfirmModal
                    }.ShowModalAsync();

                    return;
                }

                // Offline, the clone gets a newly generated offline id; online, it starts with the
                // source id.
                var clonedTimeEntry = new TimeEntry(timeEntry)
                {
                    id = IsOffline ? IdUtil.GenerateIdForNewOfflineEntry() : timeEntry.id
                };

                // The clone uses the user's current time zone, not the source entry's.
                clonedTimeEntry.timeInterval.timeZone = CurrentUser.settings.timeZone;

                var project = timeEntry.project != null ? ProjectsHandler.Projects.FirstOrDefault(x => x.id == timeEntry.project.id) : null;

                clonedTimeEntry.SetActiveTags();
                // The project is kept for admins, or for others only when it is found and allowed;
                // for example, a non-admin whose project is missing or not allowed gets a clone
                // with no project.
                clonedTimeEntry.SetProject(CurrentUser.isAdmin || project != null && project.IsAllowed ? project : null);
                clonedTimeEntry.EntryAction = EntryAction.DUPLICATE;

                // The pattern matches only when workspace settings and break settings exist and
                // breaks are disabled, so a copied break becomes a regular entry.
                if (ActiveWorkspace.workspaceSettings is { breakSettings.breaksEnabled: false })
                {
                    clonedTimeEntry.type = "REGULAR";
                }

                // Admins in a workspace with time off active keep a time-off type on the copy.
                if (ActiveWorkspace.workspaceSettings.timeOff.active && CurrentUser.isAdmin && timeEntry.IsTimeOffEntry())
                {
                    clonedTimeEntry.type = timeEntry.type;
                }

                // Offline, the clone is marked for insertion on a later sync; online, it is sent
                // to the server now.
                if (IsOffline)
                {
                    clonedTimeEntry.SaveOperation = SaveOperation.INSERT;
                }
                else
                {
                    await TimeEntryHandler.SendTimeEntryRequestAsync(new SendEntryConfig(clonedTimeEntry, _httpErrorHandler, ViewModelBase.WithForceTimer));
                }

                // An archived clone stops here, before last-used project, pomodoro and local
                // storage updates.
                if (clonedTimeEntry.IsEntityArchived)
                    return;

                if(!string.IsNullOrEmpty(clonedTimeEntry.projectId))
                {
                    _settingsHandler.LocalWorkspaceSettings.LastUsedProject = clonedTimeEntry.projectId;
                    _settingsHandler.UpdateLocalWorkspaceSettings();
                }

                // A copy of a pomodoro break entry is recorded as a pomodoro break too.
                if (_pomodoroBreakEntriesHandler?.IsPomodoroBreakEntry(timeEntry.id) is true)
                {
                    _pomodoroBreakEntriesHandler.AddPomodoroBreakEntry(new PomodoroBreakEntry(clonedTimeEntry.id, ActiveWorkspace.id, CurrentUser.id));
                }

                // The clone is stored locally, and the list re-rendered and paging recomputed.
                _localDataHandler.UpsertTimeEntry(new UpsertEntryConfig(clonedTimeEntry, CurrentApprovalPeriod, CurrentUser, CurrentTimeEntry.GetEntryTimeZone(ActiveWorkspace?.workspaceSettings), true));

                UpdateDataManager(true);

                SetLoadMoreVisible();
            }
            catch (Exception ex)
            {
                GarlelioLogger.AddError(ex);
            }
        }

        /// <summary>
        /// Loads the next page of past entries and merges it into the local data.
        /// </summary>
        public async Task LoadMoreAsync()
        {
            try
            {
                _dispatcherWrapper.InvokeAsync(System.Windows.Application.Current, () =>
                {
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                });

                LoadMoreButtonText = LocalizationStrings.Loading;

                // The pre-increment requests the page after the last one loaded; for example,
                // after a list refresh sets the counter to 0, the first call asks for page 1.
                var timeEntriesBulk = await _userHandler.GetTimeEntries(CurrentUser.id, ActiveWorkspace?.id, ActiveWorkspace?.workspaceSettings?.timeViewMode, CreateDefaultApiConfigData(_httpErrorHandler, null, true, null, null), ++_currentTimeEntriesListPage).ConfigureAwait(continueOnCapturedContext: false);
                // Entries without an end time are running and are left out of the past-entries
                // list.
                timeEntriesBulk.timeEntriesList = timeEntriesBulk.timeEntriesList.Where(t => t.timeInterval.end != null).ToList();
                // Merging folds the page into the local container using the current approval
                // period; visibility is then recomputed from the new count.
                ModelsExtensions.Merge(_localDataHandler.DataContainer.Data, timeEntriesBulk, CurrentApprovalPeriod);
                SetLoadMoreVisible();
                UpdateDataManager(renderEntries: true);
            }
            finally
            {
                // The cursor and button text are restored even when the request or merge throws.
                _dispatcherWrapper.InvokeAsync(System.Windows.Application.Current, () =>
                {
                    System.Windows.Input.Mouse.OverrideCursor = null;
                });

                LoadMoreButtonText = LocalizationStrings.LoadMore;
            }
        }

        public async Task RefreshAllAsync(LoadDataConfig config)
        {
            // Concurrent calls are dropped while a refresh is running, before the finally block
            // below could reset the running refresh's flag. Offline, the flag is still set and
            // then reset by the finally block.
            if (_refreshInProgress)
                return;

            // The flag is set inside the try so the finally block always clears it.
            try
            {
                _refreshInProgress = true;
                IsLoaded = false;
                
                // Stale ids of deleted entries updated offline are cleared before any reload.
                TimeEntryHandler?.DeletedTimeEntriesThatAreUpdatedInOfflineIds?.Clear();

                // Offline, nothing is reloaded; the finally block still restores IsLoaded.
                if (IsOffline)
                    return;

                if (config != null && config.ShowBusyIndicator)
                    IsBusy = true;

                if (config != null && config.CloseOtherWindows)
                    await GarlelioWindow.CloseRenraNixSafeAsync(GarlelioWindowEnum.DETAILS, GarlelioWindowEnum.CREATE_PROJECT);

                WSChangeErrorVisible = false;
                ManualModeDurationTime = DateTimeUtil.FormatTimeSpan(TimeSpan.Zero, DurationFormat, NumberFormat, ":", "", "", "", true);

                // Only the logout and sync options are passed on; loading uses fresh config.
                await LoadDataAsync(new LoadDataConfig(logoutOnException: config.LogoutOnException, syncOfflineEntries: config.SyncOfflineEntries));

                CheckIfManualModeIsDisabled();
                
                await AccountVerificationHandler.CheckIfAccountIsVerifiedAsync();

                await LoadEntitiesAsync();

                // A running entry found after reload becomes current and restarts the clock; with
                // none, the current entry is cleared and the clock stopped.
                var runningEntry = _localDataHandler.GetRunningEntry();

                if (runningEntry != null)
                {
                    CurrentTimeEntry = runningEntry;
                    _clock.Start();

                    IsStarted = true;
                }
                else
                    ClearCurrentTimeEntryAndStopTimer();

                // With pomodoro enabled but nothing running, pomodoro and its break are stopped so
                // they do not run without an entry.
                if (_settingsHandler.TimeTrackingSettings.PomodoroTimerEnabled && runningEntry == null)
                    PomodoroFeature?.StopPomodoroAndPomodoroBreak();

                UpdateDetailsForEntry(CurrentTimeEntry);

                RefreshScreenshotEnabled();
                RenderEntries();

                AtViewModel?.RefreshMidnightSplitTimer();

                // The preferences account tab is reloaded on the UI thread, only when that window
                // is open with its expected view model.
                _dispatcherWrapper.Invoke(System.Windows.Application.Current, () =>
                {
                    if (GarlelioWindow.PreferenceWindow?.DataContext is PreferencesViewModel { } prefVM)
                    { 
                        prefVM.LoadAccountTab();
                    }
                });

                await _dataAnalyticsHandler.SendDataAnalyticsToServer();
            }
            catch (Exception ex)
            {
                // HTTP wrapper exceptions are neither logged nor cause logout; any other failure
                // is logged and logs out only when the config asks.
                if (ex is not Garlelio.Shared.Exceptions.HttpWrapperException)
                {
                    GarlelioLogger.AddError(ex, "Refresh app failed. Logging user out.");

                    if(config != null && config.LogoutOnException)
                        await LogoutUserAsync(null, "RefreshAllAsync");
                }
            }
            finally
            {
                // IsBusy is reset only when this call set it.
                _refreshInProgress = false;
                IsLoaded = true;

                if (config != null && config.ShowBusyIndicator)
                    IsBusy = false;
            }
        }

        /// <summary>
        /// Reloads the first page of entries; showLoader controls whether IsLoaded toggles around
        /// the reload.
        /// </summary>
        public async Task RefreshTimeEntriesListAsync(bool closeOpenedWindows = true, bool showLoader = true)
        {
            try
            {
                if(closeOpenedWindows)
                    await GarlelioWindow.CloseRenraNixSafeAsync(GarlelioWindowEnum.DETAILS);

                if (showLoader)
                    IsLoaded = false;
                // Resets paging so later load-more calls continue from page 1.
                _currentTimeEntriesListPage = 0;

                await LoadTimeEntriesBulkAsync();

                SetLoadMoreVisible();

                UpdateDataManager(renderEntries: true);
                CheckNoEntries();
            }
            catch (Exception ex)
            {
                GarlelioLogger.AddError(ex);
            }
            finally
            {
                if (showLoader)
                    IsLoaded = true;
            }
        }

        /// <summary>
        /// Saves the tracker window's size and location into the general settings; nothing is saved
        /// when no user is logged in.
        /// </summary>
        public void SaveSettings()
        {
            if (CurrentUser == null)
                return;

            if(GarlelioWindow.TimeTrackerWindow != null)
            {
                // Item1 holds the size and Item2 the location.
                var currentAppSizeAndLocation = GarlelioWindow.TimeTrackerWindow.GetCurrentAppSizeAndLocation();

                _settingsHandler.GeneralSettings.AppHeight = currentAppSizeAndLocation.Item1.Height;
                _settingsHandler.GeneralSettings.AppWidth = currentAppSizeAndLocation.Item1.Width;
                _settingsHandler.GeneralSettings.AppLocationX = currentAppSizeAndLocation.Item2.X;
                _settingsHandler.GeneralSettings.AppLocationY = currentAppSizeAndLocation.Item2.Y;
            }
            else
                GarlelioLogger.AddWarning("TimeTrackerWindow is null when trying to save app size and location to settings");


            // General settings are persisted even when the window was missing and size and
            // location were not updated.
            _settingsHandler.UpdateGeneralSettings();
        }

        /// <summary>
        /// Empty text leaves SearchEntries unchanged.
        /// </summary>
        public async Task SearchForTimeEntriesAsync(string searchText)
        {
            if (string.IsNullOrEmpty(searchText))
                return;

            SearchEntries = await TimeEntryHandler.SearchForTimeEntriesAsync(searchText);
        }

        public void SetLoadMoreVisible()
        {
            // Visible when online and fewer entries are loaded than exist; for example, 50 of 120
            // shows it, while a null list makes the lifted comparison false and hides it.
            LoadMoreVisible = !IsOffline && _localDataHandler.DataContainer.Data.timeEntriesList?.Count < _localDataHandler.DataContainer.Data.allEntriesCount;
        }

        /// <summary>
        /// Toggles the tracker and autotracker windows with their owned windows, forced onto the
        /// dispatcher.
        /// </summary>
        public Task ShowHideAppAsync()
        {
            return _dispatcherWrapper.InvokeAsync(System.Windows.Application.Current, async () =>
            {
                var timeTrackerWindow = GarlelioWindow.TimeTrackerWindow;
                var atWindow = GarlelioWindow.AutotrackerWindow;
                // Visibility is read before toggling, so true here means the windows are being
                // hidden.
                var mainWindowWasVisible = timeTrackerWindow.IsVisible;

                await GarlelioWindow.ShowHideWindowAndItsOwnedWindowsAsync(timeTrackerWindow, DispatcherCallData.DefaultDispatcherCallData);
                await GarlelioWindow.ShowHideWindowAndItsOwnedWindowsAsync(atWindow, DispatcherCallData.DefaultDispatcherCallData);

                if (mainWindowWasVisible)
                {
                    // While hidden, shortcuts of the local-only group are turned off.
                    _shortcutsHandler?.DisableShortcuts(Handlers.Interfaces.ShortcutsGroup.LOCAL_ONLY);
                }
                else
                {
                    //unminimalizing
                    if (timeTrackerWindow != null && timeTrackerWindow.WindowState == System.Windows.WindowState.Minimized)
                        timeTrackerWindow.WindowState = System.Windows.WindowState.Normal;

                    // Both windows are restored from minimized before the tracker window is
                    // activated.
                    if (atWindow != null && atWindow.WindowState == System.Windows.WindowState.Minimized)
                        atWindow.WindowState = System.Windows.WindowState.Normal;

                    timeTrackerWindow?.Activate();
                } 
            }, DispatcherCallData.DefaultForceInvokeDispatcherCallData);
        }

        /// <summary>
        /// A running timer is stopped without stopping pomodoro timers; otherwise the tracking mode
        /// picks the start action.
        /// </summary>
        private async Task StartStopTimerShortcutAsync()
        {
            if (IsStarted)
            {
                await StopTimerAsync(new StopTimerConfig(alsoStopPomodoroTimers: false));
            }
            else
            {
                switch (TimeTrackingMode)
                {
                    case TimeTrackingMode.TIMER:
                        await StartTimerAsync(new StartTimerConfig(timerType: TimerType.REGULAR));
                        break;
                    case TimeTrackingMode.MANUAL:
                        // In manual mode, the details window for a new entry opens only when a
                        // details view is not already active.
                        if(GarlelioWindow.IsWindowActive<DetailsView>() == false)
                        {
                            await _detailsWindowHandler.HandleDetailsWindowForNewEntryAsync(TimeEntryDescription, ManualModeDurationTime);
                        }

                        break;
                    case TimeTrackingMode.BREAK:
                        await StartTimerAsync(new StartTimerConfig(timerType: TimerType.BREAK));
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Returns false when the application is disabled or any step fails; on success the entry
        /// is running, stored locally and shown in details.
        /// </summary>
        public async Task<bool> StartTimerAsync(StartTimerConfig config)
        {
            if (IsApplicationEnabled == false)
                return false;

            try
            {
                // The handler prepares CurrentTimeEntry, so the description is re-announced to
                // bindings afterwards.
                await TimeEntryHandler.PrepareCurrentEntryForStartingAsync(config, ProjectsHandler);

                OnPropertyChanged(nameof(TimeEntryDescription));

                _clock.Start();

                // A predefined tracking mode in the config takes precedence over the one derived
                // from the timer type and break mode.
                SetTrackingMode(timeTrackingMode: config.PredefinedTrackingMode ?? config.TimerType.GetTrackingMode(IsBreakModeEnabled), syncWithServer: config.SyncTrackingModeWithServer, setCachedDescription: config.SetCachedDescription);

                CustomFieldsHandler?.SetupCustomFieldsForEntry(CurrentTimeEntry);

                if (!IsOffline)
                {
                    // An empty or whitespace response is treated as failure and thrown, which
                    // sends control to the catch below.
                    var response = await TimeEntryHandler.SendTimeEntryOrQueueOfflineAsync(new SendEntryConfig(CurrentTimeEntry, _httpErrorHandler, WithForceTimer));

                    if(string.IsNullOrWhiteSpace(response))
                    {
                        throw new Exception("StartTimerAsync failed while sending time entry to the server.");
                    }
                }
                else
                    CurrentTimeEntry.SetSaveOperation(CurrentTimeEntry.IsNew() ? SaveOperation.INSERT : SaveOperation.UPDATE);

                // Starting a pomodoro break records the new entry id as a pomodoro break.
                if (config.TimerType == TimerType.POMODORO_BREAK)
                {
                    _pomodoroBreakEntriesHandler.AddPomodoroBreakEntry(new PomodoroBreakEntry(CurrentTimeEntry.id, ActiveWorkspace.id, CurrentUser.id));
                }

                // IsStarted is set only after sending or marking the entry succeeded, so a failure
                // never leaves it true.
                IsStarted = true;

                PomodoroFeature?.HandlePomodoroTimersOnStartedChanged(true, CurrentTimeEntry);

                _localDataHandler.UpsertTimeEntry(new UpsertEntryConfig(CurrentTimeEntry, CurrentApprovalPeriod, CurrentUser, CurrentTimeEntry.GetEntryTimeZone(ActiveWorkspace?.workspaceSettings)));
                UpdateDetailsForEntry(CurrentTimeEntry);

                return true;
            }
            catch (Exception ex)
            {
                // HTTP wrapper exceptions are not logged here, but every failure clears the
                // current entry and stops the clock.
                if(ex is not Garlelio.Shared.Exceptions.HttpWrapperException)
                    GarlelioLogger.AddError(ex);

                ClearCurrentTimeEntryAndStopTimer();

                return false;
            }
        }
    }
}
