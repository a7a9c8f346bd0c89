using Garlelio.Shared.Enums;
using Garlelio.Shared.Exceptions;
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Logger;
using Garlelio.Shared.Model;
using Garlelio.Shared.Model.Base;
using Garlelio.Shared.Model.Config;
using RenraNix.Controls.Base;
using RenraNix.DispatcherWrapper;
using RenraNix.Handlers.Interfaces;
using RenraNix.Helpers;
using RenraNix.Localization;
using RenraNix.Pomodoro;
using RenraNix.View;
using RenraNix.View.Modals.Base;
using RenraNix.ViewData;
using RenraNix.ViewModels;
using RenraNix.ViewModels.Base;
using RenraNix.ViewModels.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace RenraNix.Handlers
{
    public class DetailsWindowHandler : IDetailsWindowHandler, ITimeTrackerViewModelAware
    {
        private readonly IProjectsHandler _projectsHandler;
        private readonly ITimeEntryHandler _timeEntryHandler;
        private readonly IPomodoroFeature _pomodoroFeature;
        private readonly Garlelio.Shared.Handlers.Interfaces.IUserHandler _userHandler;
        private readonly IDataAnalyticsHandler _dataAnalyticsHDataBaseHandler;
        private readonly ICustomFieldsHandler _customFieldsHandler;
        private readonly ITagsHandler _tagsHandler;
        private readonly ITasksHandler _tasksHandler;
        private readonly ISettingsHandler _settingsHandler;
        private readonly ILocalDataHandler _localDataHandler;
        private readonly IHttpErrorHandler _httpErrorResponseHandler;
        private readonly IDispatcherWrapper _dispatcherWrapper;
        private static readonly SemaphoreSlim _openDetailsWindowSemaphore = new(1, 1);

        public DetailsWindowHandler(IProjectsHandler projectsHandler, ITimeEntryHandler timeEntryHandler, IPomodoroFeature pomodoroFeature, Garlelio.Shared.Handlers.Interfaces.IUserHandler userHandler, IDataAnalyticsHandler dataAnalyticsHDataBaseHandler,
            ICustomFieldsHandler customFieldsHandler, ITagsHandler tagsHandler, ITasksHandler tasksHandler, ISettingsHandler settingsHandler, ILocalDataHandler localDataHandler, IHttpErrorHandler httpErrorResponseHandler, IDispatcherWrapper dispatcherWrapper)
        {
            _projectsHandler = projectsHandler;
            _timeEntryHandler = timeEntryHandler;
            _pomodoroFeature = pomodoroFeature;
            _userHandler = userHandler;
            _dataAnalyticsHDataBaseHandler = dataAnalyticsHDataBaseHandler;
            _customFieldsHandler = customFieldsHandler;
            _tagsHandler = tagsHandler;
            _tasksHandler = tasksHandler;
            _settingsHandler = settingsHandler;
            _localDataHandler = localDataHandler;
            _httpErrorResponseHandler = httpErrorResponseHandler;
            _dispatcherWrapper = dispatcherWrapper;
        }

        public ITimeTrackerViewModel TimeTrackerViewModel { get; set; }

        public Task HandleDetailsWindowForExistingEntryAsync(TimeEntry timeEntry, bool sendTimeEntryToServerOnSave = true, bool saveButtonValidationEnabled = true,
            Action<DialogResult<DetailsViewOutputData>> onDetailsClosed = null)
        {
            var data = new DetailsViewInputData()
            {
                InputEntries = new List<TimeEntry> { timeEntry },
                CallerWindow = GarlelioWindow.TimeTrackerWindow,
                OpeningReason = timeEntry.IsRunning() ? DetailsWindowOpeningReason.EDIT_RUNNING_ENTRY : DetailsWindowOpeningReason.EDIT_EXISTING_ENTRY,
                EndTimeIsReadonly = timeEntry.IsRunning(),
                DateIsReadonly = timeEntry.IsRunning(),
                TotalEntriesCount = 1,
                Title = GetTitleForEditEntry(timeEntry),
                SendTimeEntryToServerOnSave = sendTimeEntryToServerOnSave,
                SaveButtonValidationEnabled = saveButtonValidationEnabled,
                OnDetailsClosed = onDetailsClosed
            };
            return HandleDetailsWindowAsync(data);
        }

        public Task HandleDetailsWindowForNewEntryAsync(string entryDescription, string entryDurationAsString, Action<DialogResult<DetailsViewOutputData>> onDetailsClosed = null)
        {
            var entry = new TimeEntry() { description = entryDescription };
            entry.timeInterval.timeZone = ViewModelBase.CurrentUser?.settings?.timeZone;
            entry.SetDuration(entryDurationAsString, ViewModelBase.DurationFormat);

            return HandleDetailsWindowForNewEntryAsync(entry, onDetailsClosed);
        }

        public Task HandleDetailsWindowForNewEntryAsync(TimeEntry entry, Action<DialogResult<DetailsViewOutputData>> onDetailsClosed = null)
        {
            var data = new DetailsViewInputData()
            {
                InputEntries = new List<TimeEntry> { entry },
                CallerWindow = GarlelioWindow.TimeTrackerWindow,
                OpeningReason = DetailsWindowOpeningReason.ADD_NEW_ENTRY,
                Title = string.Format(LocalizationStrings.NewEntity, LocalizationStrings.TimeEntry),
                SetDefaultProject = true,
                SendTimeEntryToServerOnSave = true,
                TotalEntriesCount = 1,
                OnDetailsClosed = onDetailsClosed
            };
            return HandleDetailsWindowAsync(data);
        }

        public Task HandleDetailsWindowForNewEntryFromSearchResultAsync(TimeEntry entry, Action<DialogResult<DetailsViewOutputData>> onDetailsClosed = null)
        {
            var data = new DetailsViewInputData()
            {
                InputEntries = new List<TimeEntry> { entry },
                CallerWindow = GarlelioWindow.TimeTrackerWindow,
                OpeningReason = DetailsWindowOpeningReason.ADD_NEW_ENTRY,
                Title = string.Format(LocalizationStrings.NewEntity, LocalizationStrings.TimeEntry),
                SendTimeEntryToServerOnSave = true,
                TotalEntriesCount = 1,
                OnDetailsClosed = onDetailsClosed
            };
            return HandleDetailsWindowAsync(data);
        }

        public Task HandleDetailsWindowForGroupEntryAsync(List<TimeEntry> timeEntries, Action<DialogResult<DetailsViewOutputData>> onDetailsClosed = null)
        {
            throw new NotImplementedException("Group entry is not implemented yet");
        }

        public Task AddFromAutoTrackerAsync(List<TimeEntry> timeEntries, Action<DialogResult<DetailsViewOutputData>> onDetailsClosed = null)
        {
            var data = new DetailsViewInputData()
            {
                InputEntries = timeEntries,
                CallerWindow = GarlelioWindow.AutotrackerWindow,
                OpeningReason = DetailsWindowOpeningReason.AT_ADD,
                DateIsReadonly = true,
                Title = $"{LocalizationStrings.AddSelected} ({timeEntries.Count})",
                Subtitle = LocalizationStrings.AddEachRecordAsTimeEntry,
                OverrideCloseDetailsMethod = true,
                SetDefaultProject = true,
                ShowDetailsAsModal = true,
                DefaultDescription = timeEntries.Count > 1 ? LocalizationStrings.MultipleEntriesDescription : null,
                DescriptionIsReadonly = timeEntries.Count > 1,
                TotalEntriesCount = timeEntries.Count,
                OnDetailsClosed = onDetailsClosed
            };

            return HandleDetailsWindowAsync(data);
        }

        public Task MergeFromAutoTrackerAsync(TimeEntry mergeEntry, int mergeItemsCount, Action<DialogResult<DetailsViewOutputData>> onDetailsClosed = null)
        {
            var data = new DetailsViewInputData()
            {
                InputEntries = new List<TimeEntry> { mergeEntry },
                CallerWindow = GarlelioWindow.AutotrackerWindow,
                OpeningReason = DetailsWindowOpeningReason.AT_MERGE,
                SetDefaultProject = true,
                Title = $"{LocalizationStrings.MergeSelected} ({mergeItemsCount})",
                Subtitle = LocalizationStrings.MergeSelectedAsSingleTimeEntry,
                SendTimeEntryToServerOnSave = true,
                ShowDetailsAsModal = true,
                TotalEntriesCount = mergeItemsCount,
                OnDetailsClosed = onDetailsClosed
            };

            return HandleDetailsWindowAsync(data);
        }

        public async Task HandleDetailsWindowAsync(DetailsViewInputData data)
        {
            if (data is null || data.InputEntries is null || data.InputEntries.Count <= 0)
            {
                data?.OnDetailsClosed?.Invoke(new DialogResult<DetailsViewOutputData>(null, true));
                return;
            }

            bool releasedByDispatchedWork = false;
            try
            {
                // The semaphore is static, so only one open sequence runs at a time across every
                // handler instance. Once work is dispatched, its finally block calls ReleaseSafe;
                // otherwise the outer finally block does.
                await _openDetailsWindowSemaphore.WaitAsync();
                // This keeps the caller's own list before the deep copy replaces
                // data.InputEntries. The untouched first entry is later passed to
                // UpdateTimeEntryAsync as the original, next to the edited output entry.
                var originalInputEntriesList = data.InputEntries;

                // For the purpose of the edit entry, new entry and also split entry, we are creating the DEEP copies of the data,
                // for 2 reasons:
                // 1. Inside the DetailsView, we do not want direct reference on parent's(TimeTrackerViewModel) CurrentTimeEntry or entries in EntriesList so that the 
                // 'parent' elements remains unchanged when user is editing it inside the 'Details'.
                // 2. For new entry case, the event 'TimeTrackerViewModel.CurrentTimeEntry' remains unchanged even if we start typing in the Description TextBox(in DetailsView).
                // As we are creating the deep copies of the data, on any changes, nothing happens to the parent, means no unnecessary PropertyChanged event is triggered.
                // On clicking SAVE, we pass it to the parent for saving, from the output DetailsViewOutputData
                MakeDeepCopyOfInputEntries(data);
                var initialEntry = data.InputEntries[0];
                // This is captured before any editing in the dialog. When the entry came in with
                // missing required fields, saving clears its id and sends a SAVE request instead
                // of an update.
                bool initialEntryHadMissingRequiredFields = initialEntry.HasMissingRequiredFields;

                // If a details window already shows an entry with the same id, nothing new opens
                // and the caller gets a cancelled result. An entry with no id never matches, so
                // new entries always open.
                if (IsDetailsOpenedForTimeEntry(initialEntry?.id))
                {
                    data.OnDetailsClosed?.Invoke(new DialogResult<DetailsViewOutputData>(null, true));
                    return;
                }

                // The start time is taken from the copy before the dialog can change it. For a
                // running entry, Pomodoro notifications are re-handled only when the hour or
                // minute of the start differs from this value.
                var originalStartTime = data.InputEntries[0].timeInterval.start;

                // Any details window already open is closed first, so only one DetailsView exists
                // at a time.
                await GarlelioWindow.CloseRenraNixSafeAsync(GarlelioWindowEnum.DETAILS);
                if (data.SetDefaultProject)
                {
                    // The default project is set on the copied entry only when the opening reason
                    // asks for it: a new entry, or an auto-tracker add or merge.
                    await _projectsHandler.SetDefaultProjectToTimeEntryAsync(initialEntry);
                }

                await GarlelioWindow.RestoreWindowAsync(data.CallerWindow);

                await _projectsHandler.PrepareProjectForOpeningDetailsWindow(initialEntry);

                /// IMPORTANT
                /// Reason behind the ApplicationIdle invoke:
                /// When we open the DetailsView modal window(non-maximized) for any project while the ProjectsList window is open(maximized),
                /// the DetailsView window opens above the ProjectsList window.
                /// Similarly, when we close the DetailsView window, the ProjectsList remains adove the already opened TimeTracker window - to avoid this we call 'RefreshTopBarState()' method
                /// which restores the TimeTracker's Topmost property.
                /// But the problem arises when we call some heavy operations(e,g LoadCustomFieldsAsync()) then the SaveAndClose button on the DetailsView(which clears
                /// all the time entries inside the ProjectsList), remains clickable for a while, and user have clicked that button several times
                /// while the operation was inprogress, which crashes the app.
                /// As a solution, I changed the DispatcherPriority to 'ApplicationIdle'
                /// I did NOT changed the DispatcherPriority for 'OnDetailsClosed' method as this method executes quickly and
                /// big delay on the SaveAndClose button will be experienced by the user. Whereas calling LoadCustomFieldsAsync after the DetailsView window is opened, rarely has any effect on the SaveAndClose button, that's why it has been put inside InvokeAsync().
                _ = _dispatcherWrapper.InvokeAsync(System.Windows.Application.Current, async () =>
                {
                    try
                    {
                        //DetailsView
                        var detailsWindow = new DetailsView(new DetailsViewModel(data, TimeTrackerViewModel, _userHandler, _dataAnalyticsHDataBaseHandler,
                            _dispatcherWrapper, _httpErrorResponseHandler, _localDataHandler, OnDetailsClosed));

                        #region Wait for the ViewModel to load()
                        //we are waiting for the ViewModel to load() before showing the DetailsView
                        //as we sometimes need to modify the Tags property right after the Load()
                        //something like, adding the 'Archived' tag to the Entry.Tag list, if user had the archived tag
                        await detailsWindow.InitializationTaskCompletionSource.Task;
                        #endregion

                        detailsWindow.SetStartupLocation(data.ShowDetailsAsModal, data.CallerWindow);

                        if (data.ShowDetailsAsModal)
                            detailsWindow.ShowDialog();
                        else
                            detailsWindow.Show();

                        // This is a local async void handler, so every exception is caught inside
                        // it. The finally block always hands the result to the caller's callback,
                        // including the cancelled case and the case where an exception was stored
                        // on the result.
                        async void OnDetailsClosed(DialogResult<DetailsViewOutputData> dialogResult)
                        {
                            try
                            {
                                // With OverrideCloseDetailsMethod set, as in the auto-tracker add,
                                // nothing is saved here. The caller's callback receives the output
                                // and does the work. Empty or cancelled results also skip straight
                                // to the callback.
                                if (!data.OverrideCloseDetailsMethod && !dialogResult.Cancelled && dialogResult.Result is not null &&
                                dialogResult.Result.OutputEntries is not null && dialogResult.Result.OutputEntries.Count > 0)
                                {
                                    //split entry from context menu has only 1 entry
                                    var outputEntry = dialogResult.Result.OutputEntries[0];

                                    // An entry that still has missing required fields is taken out
                                    // of the error entries list before it is saved again.
                                    if (outputEntry.HasMissingRequiredFields)
                                        _timeEntryHandler.RemoveEntryFromErrorEntriesList(outputEntry);

                                    if (data.SendTimeEntryToServerOnSave)
                                    {
                                        // While offline, the entry is written only to the local
                                        // cache, marked CREATE and stamped with the current user
                                        // and workspace. The duration is recalculated from the
                                        // interval before the upsert.
                                        if (TimeTrackerViewModel.IsOffline)
                                        {
                                            outputEntry.SetSaveOperation(SaveOperation.INSERT);
                                            outputEntry.userId = ViewModelBase.CurrentUser.id;
                                            outputEntry.workspaceId = ViewModelBase.ActiveWorkspace?.id;
                                            outputEntry.UpdateDuration();

                                            //only saving to local cache
                                            //for offline timers, we set Save operation to CREATE and upsert
                                            _localDataHandler.UpsertTimeEntry(new UpsertEntryConfig(outputEntry, ViewModelBase.CurrentApprovalPeriod,
                                                ViewModelBase.CurrentUser, outputEntry.GetEntryTimeZone(ViewModelBase.ActiveWorkspace?.workspaceSettings), true));
                                        }
                                        else
                                        {
                                            // Clearing the id makes the server treat the entry as
                                            // new rather than as an update of the incomplete one.
                                            if (initialEntryHadMissingRequiredFields)
                                                outputEntry.id = string.Empty;

                                            // A SAVE request is sent for new entries, merges and
                                            // splits, and for entries that had missing fields.
                                            // Only a complete existing entry goes through the
                                            // update path.
                                            if (initialEntryHadMissingRequiredFields || !data.IsEditExistingEntry)
                                            {
                                                outputEntry.EntryAction = EntryAction.MANUAL_ADD;
                                                await _timeEntryHandler.SendTimeEntryRequestAsync(new SendEntryConfig(outputEntry, _httpErrorResponseHandler,
                                                    forceTimer: ViewModelBase.WithForceTimer));
                                            }
                                            else
                                            {
                                                var missingRequiredFields = await _timeEntryHandler.UpdateTimeEntryAsync(originalInputEntriesList[0], outputEntry, _customFieldsHandler);
                                                // If the update reports missing required fields, the
                                                // window is closed and the rest of the save steps
                                                // are skipped. The finally block still invokes the
                                                // caller's callback.
                                                if (missingRequiredFields is not null && missingRequiredFields.Count > 0)
                                                {
                                                    await GarlelioWindow.CloseRenraNixSafeAsync(GarlelioWindowEnum.DETAILS);
                                                    return;
                                                }
                                            }
                                        }
                                    }

                                    // For a running entry, the edited copy replaces
                                    // CurrentTimeEntry, so the timer continues from the edited
                                    // start time.
                                    if (data.OpeningReason is DetailsWindowOpeningReason.EDIT_RUNNING_ENTRY)
                                    {
                                        if (_settingsHandler.TimeTrackingSettings.PomodoroTimerEnabled &&
                                            !outputEntry.timeInterval.start.EqualsByHourAndMinutes(originalStartTime))
                                            _pomodoroFeature?.HandleNotificationsForTimeEntry(outputEntry);

                                        TimeTrackerViewModel.CurrentTimeEntry = outputEntry;
                                        //when running entry is updated, we need to update details data for this entry as well
                                        TimeTrackerViewModel.UpdateDetailsForEntry(outputEntry);
                                    }

                                    // The entries list is reloaded after every save, online or
                                    // offline.
                                    await TimeTrackerViewModel.RefreshTimeEntriesListAsync();

                                    // After a new entry is added while no timer runs, the
                                    // tracker's input fields are reset. While a timer runs they
                                    // are left as they are.
                                    if (!TimeTrackerViewModel.IsStarted && data.OpeningReason == DetailsWindowOpeningReason.ADD_NEW_ENTRY)
                                    {
                                        TimeTrackerViewModel.ResetTimeEntryValues();
                                    }

                                    if (_settingsHandler.TimeTrackingSettings.IsReminderOn)
                                    {
                                        //we need to restart the reminder timer to avoid situation where reminder pops up when the user is tracking time
                                        TimeTrackerViewModel.ReminderService.RestartReminderTimer(_settingsHandler.TimeTrackingSettings.RemindMeEveryXMinutes * 60000);
                                    }

                                    //remember last used project
                                    if (data.OpeningReason is not DetailsWindowOpeningReason.EDIT_RUNNING_ENTRY && !string.IsNullOrEmpty(outputEntry.projectId))
                                    {
                                        _settingsHandler.LocalWorkspaceSettings.LastUsedProject = outputEntry.projectId;
                                        _settingsHandler.UpdateLocalWorkspaceSettings();
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // HttpWrapperException is not logged again here. Any exception is
                                // attached to the result and the details window is closed.
                                if (ex is not HttpWrapperException)
                                    GarlelioLogger.AddError(ex);

                                dialogResult.Exception = ex;
                                await GarlelioWindow.CloseRenraNixSafeAsync(GarlelioWindowEnum.DETAILS);
                            }
                            finally
                            {
                                data.OnDetailsClosed?.Invoke(dialogResult);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // If building or loading the window fails, the caller gets a cancelled
                        // result and the user sees a generic error box.
                        data.OnDetailsClosed?.Invoke(new DialogResult<DetailsViewOutputData>(null, true));

                        GarlelioLogger.AddError(ex);
                        System.Windows.MessageBox.Show(LocalizationStrings.ErrorOccured, LocalizationStrings.Ok, System.Windows.MessageBoxButton.OK);
                    }
                    finally
                    {
                        //we need to release semaphore once the 'OnDetailsClosed(DialogResult<DetailsViewOutputData> dialogResult)' method is completed
                        _openDetailsWindowSemaphore.ReleaseSafe();
                    }

                }, DispatcherCallData.ApplicationIdleForceInvokeDispatcherData);
                releasedByDispatchedWork = true;
            }
            catch (Exception ex)
            {
                // A failure before dispatching, such as in the copy or the project preparation,
                // reports a cancelled result to the caller.
                data.OnDetailsClosed?.Invoke(new DialogResult<DetailsViewOutputData>(null, true));
                GarlelioLogger.AddError(ex, $"HandleDetailsWindow failed. Details was opened for {data?.OpeningReason}");
            }
            finally
            {
                if (!releasedByDispatchedWork)
                    _openDetailsWindowSemaphore.ReleaseSafe();
            }
        }

        /// <summary>
        /// Returns false when no details window is open, the message is empty or the refresh
        /// throws. Otherwise it returns true, even when no keyword matched. The keyword checks run
        /// in order and only the first match is handled. For example, a message containing both
        /// "project" and "task" refreshes projects only.
        /// </summary>
        public async Task<bool> TryRefreshCurrentlyOpenedDetailsWindowAsync(string socketMessage)
        {
            var detailsWindow = GarlelioWindow.GetWindowOfType<DetailsView>();
            if (detailsWindow?.DataContext is not IDetailsViewModel detailsViewModel)
                return false;

            if (string.IsNullOrWhiteSpace(socketMessage))
                return false;

            try
            {
                // Tag, client, task and project list windows are closed before their data is
                // refreshed.
                await GarlelioWindow.CloseRenraNixSafeAsync(GarlelioWindowEnum.TAG_EDITOR, GarlelioWindowEnum.CLIENT_EDITOR,
                    GarlelioWindowEnum.TASK_EDITOR, GarlelioWindowEnum.PROJECT_EDITOR);

                if (socketMessage.Contains("project", StringComparison.OrdinalIgnoreCase))
                {
                    await RefreshProjectsAsync(detailsViewModel, socketMessage);

                    //refresh custom fields if there is any
                    var detailsProject = detailsViewModel.GetSelectedProject();
                    // Custom fields are refreshed only when a real project is selected, not the
                    // empty placeholder element.
                    if (detailsProject is not null && !detailsProject.IsEmptyElement())
                        await RefreshCustomFieldsAsync(detailsViewModel);
                }
                else if (socketMessage.Contains("task", StringComparison.OrdinalIgnoreCase))
                {
                    await RefreshTasksAsync(detailsViewModel);
                }
                else if (socketMessage.Contains("tag", StringComparison.OrdinalIgnoreCase))
                {
                    await RefreshTagsAsync(detailsViewModel);
                }
                else if (socketMessage.Contains("client", StringComparison.OrdinalIgnoreCase))
                {
                    //refresh clients shown in the project cards on details window
                    await RefreshProjectsAsync(detailsViewModel, socketMessage);
                }
                else if (socketMessage.Contains("custom_field", StringComparison.OrdinalIgnoreCase))
                {
                    await RefreshCustomFieldsAsync(detailsViewModel);
                }
                else if (socketMessage.Contains("workspace_settings", StringComparison.OrdinalIgnoreCase) ||
                    socketMessage.Contains("user_settings", StringComparison.OrdinalIgnoreCase) ||
                    socketMessage.Contains("profile_updated", StringComparison.OrdinalIgnoreCase))
                {
                    detailsViewModel.CheckEntityCreationPermissions();
                    detailsViewModel.RefreshPlaceholders();
                    // This call is not awaited. The custom fields below are refreshed without
                    // waiting for the pickers.
                    detailsViewModel.RefreshStartEndDurationPickersAsync(detailsWindow);

                    await RefreshCustomFieldsAsync(detailsViewModel);
                }
                return true;
            }
            catch (Exception ex)
            {
                GarlelioLogger.AddError(ex);
                return false;
            }
        }

        /// <summary>
        /// Returns true only when an open details window shows an entry with exactly this id. A
        /// null or blank id always gives false.
        /// </summary>
        internal static bool IsDetailsOpenedForTimeEntry(string timeEntryId)
        {
            //see if we have not opened DetailsView for opening the that entry, if yes, there is no need to refresh it and remove current one

            var timeEntryOpenedInDetailsView = GarlelioWindow.DetailsWindow?.DetailsViewModel?.Entry;
            if (string.IsNullOrWhiteSpace(timeEntryId) || timeEntryOpenedInDetailsView is null)
                return false;

            return timeEntryId == timeEntryOpenedInDetailsView.id;
        }

        /// <summary>
        /// The entry's project is looked up in the global projects list before the collection view
        /// is refreshed.
        /// </summary>
        async Task RefreshProjectsAsync(IDetailsViewModel detailsViewModel, string socketMessage)
        {
            var entryProjectId = detailsViewModel.Entry.projectId;
            var projectFromGlobalList = _projectsHandler.Projects.FirstOrDefault(x => x.id == entryProjectId);

            //existing entry with a project that has been made unavailable to the user:
            //only the projects list is refreshed and the time entry is kept unchanged
            if (!string.IsNullOrWhiteSpace(entryProjectId) && socketMessage != "PROJECT_DELETED" &&
                detailsViewModel.InputData.OpeningReason == DetailsWindowOpeningReason.EDIT_EXISTING_ENTRY)
            {
                if (projectFromGlobalList is null || !projectFromGlobalList.IsAllowed)
                {
                    detailsViewModel.RefreshProjectsListCollectionView();
                    return;
                }
            }

            detailsViewModel.RefreshProjectsListCollectionView();

            // In every other case a missing or disallowed project clears the selection, the tasks
            // and the entry's project. A valid project is re-selected with the fresh instance from
            // the global list.
            if (!string.IsNullOrWhiteSpace(entryProjectId))
            {
                if (projectFromGlobalList is null || !projectFromGlobalList.IsAllowed)
                {
                    //global projects list does not contain the entry's project or the user is not allowed to use it,
                    //so the selected project is reset
                    await detailsViewModel.SetSelectedProjectAsync(null, false);
                    detailsViewModel.Tasks = new ObservableCollection<GarlelioTask>();
                    await detailsViewModel.SetSelectedTaskAsync(null, false);
                    detailsViewModel.Entry.SetProject(null);
                }
                else
                {
                    await detailsViewModel.SetSelectedProjectAsync(projectFromGlobalList, false);
                    detailsViewModel.Entry.SetProject(projectFromGlobalList);
                }
            }
        }

        /// <summary>
        /// Tasks are reloaded only when a real project is selected.
        /// </summary>
        async Task RefreshTasksAsync(IDetailsViewModel detailsViewModel)
        {
            var selectedProject = detailsViewModel.GetSelectedProject();
            if (selectedProject is null || selectedProject.IsEmptyElement())
                return;

            // The task id is read before the tasks are reloaded, so the selection can be matched
            // against the new list afterwards.
            string selectedTaskId = detailsViewModel.Entry.task?.id;

            //1. load the tasks for the selected project
            await _tasksHandler.LoadTasksForProjectAsync(selectedProject, true);

            //2. load the tasks from the time entries list
            _tasksHandler.LoadTasksFromEntries(selectedProject, _localDataHandler.DataContainer.Data.timeEntriesList);

            //3. set observable tasks from the newly loaded tasks list above
            detailsViewModel.Tasks = new ObservableCollection<GarlelioTask>(selectedProject.tasks ?? new List<GarlelioTask>());

            // For an existing entry whose project is gone or not allowed, only the projects list
            // is refreshed and the task selection stays untouched.
            if (!string.IsNullOrWhiteSpace(selectedProject?.id) &&
                detailsViewModel.InputData.OpeningReason == DetailsWindowOpeningReason.EDIT_EXISTING_ENTRY)
            {
                var project = _projectsHandler.Projects.FirstOrDefault(x => x.id == selectedProject.id);
                if (project is null || !project.IsAllowed)
                {
                    //refresh projects list
                    detailsViewModel.RefreshProjectsListCollectionView();
                    return;
                }
            }

            //task selected for editing existing entry
            if (!string.IsNullOrWhiteSpace(selectedTaskId))
            {
                //find task
                var userActiveTask = detailsViewModel.Tasks.FirstOrDefault(x => x.id == selectedTaskId);
                // A task that no longer exists, or is not active and assigned to the current user,
                // is deselected. Otherwise the fresh instance is selected.
                if (userActiveTask is null || !userActiveTask.IsTaskActiveAndAssignedToUser(ViewModelBase.CurrentUser))
                {
                    await detailsViewModel.SetSelectedTaskAsync(null, false);
                }
                else
                {
                    await detailsViewModel.SetSelectedTaskAsync(userActiveTask, false);
                }
            }
        }

        /// <summary>
        /// This matches entry tags against the global tag list. A tag that is missing or archived
        /// is removed, and a live tag is replaced with the global instance that has the same id.
        /// </summary>
        async Task RefreshTagsAsync(IDetailsViewModel detailsViewModel)
        {
            //this method refactors reference of existing tags with same Id
            //and removes entry tags that no longer exist or are archived

            var idsForTagsUserHavePermissionFor = detailsViewModel.InputData.OpeningReason != DetailsWindowOpeningReason.EDIT_EXISTING_ENTRY
                ? new List<string>()
                : _localDataHandler.DataContainer.Data.timeEntriesList
                                     .FirstOrDefault(x => x.id == detailsViewModel.Entry.id)
                                     ?.tags?.Where(x => x.archived)
                                     .Select(x => x.id).ToList()
                                     ?? new List<string>();

            if (detailsViewModel.Entry.tags is not null && detailsViewModel.Entry.tags.Count > 0)
            {
                // The loop runs backwards so that RemoveAt does not shift indexes that have not
                // been visited yet.
                for (int i = detailsViewModel.Entry.tags?.Count - 1 ?? -1; i >= 0; i--)
                {
                    var tag = detailsViewModel.Entry.tags[i];
                    if (!idsForTagsUserHavePermissionFor.Contains(tag.id))
                    {
                        var existingTag = _tagsHandler.Tags.FirstOrDefault(x => x.IsEqualTo(tag));
                        if (existingTag is null)
                            //we remove tag from entry since it does not exist
                            detailsViewModel.Entry.tags.RemoveAt(i);
                        else
                        {
                            if (existingTag.archived)
                            {
                                detailsViewModel.Entry.tags.RemoveAt(i);
                            }
                            else
                                //refactor reference to existing
                                detailsViewModel.Entry.tags[i] = existingTag;
                        }
                    }
                }
            }

            //load all the tags on this DetailsView
            await detailsViewModel.LoadTagsAsync();
        }

        async Task RefreshCustomFieldsAsync(IDetailsViewModel detailsViewModel)
        {
            //get ALL custom field controls from a container/parent on the details view
            var detailsView = GarlelioWindow.DetailsWindow;
            // The custom field controls are read from the open details window's panel. If no
            // window is open, a null panel is passed.
            var entryCustomFieldControls = await CustomFieldsHandler.GetCustomFieldControlsFromPanelAsync(detailsView?.spCustomFields, _dispatcherWrapper);

            //reload the custom fields from the entry to the control collection
            _customFieldsHandler.PopulateCustomFieldValuesForEntry(detailsViewModel.Entry, entryCustomFieldControls);

            //reset all the custom fields value for non admin users who has no edit permissions
            _customFieldsHandler.ResetCustomFieldValuesForNonAdminUser(detailsViewModel);

            //load/prepare the controls
            await _customFieldsHandler.SetupAndRenderCustomFieldsForEntryAsync(detailsViewModel.Entry, detailsView?.spCustomFields);
        }

        /// <summary>
        /// Break and time off entries get their own titles, checked in that order. A running entry
        /// is titled like a new entry, and any other entry gets the plain time entry title.
        /// </summary>
        internal static string GetTitleForEditEntry(TimeEntry timeEntry)
        {
            if (timeEntry.IsBreakEntry())
                return LocalizationStrings.Break;

            if (timeEntry.IsTimeOffEntry())
                return LocalizationStrings.TimeOff;

            return timeEntry.IsRunning() ? string.Format(LocalizationStrings.NewEntity, LocalizationStrings.TimeEntry) : LocalizationStrings.TimeEntry;
        }

        /// <summary>
        /// Each entry is replaced by a new TimeEntry built from it, so edits in the dialog do not
        /// reach the caller's objects. The list itself is replaced too. A null or empty list is
        /// left as it is.
        /// </summary>
        internal static void MakeDeepCopyOfInputEntries(DetailsViewInputData data)
        {
            if (data is null || data.InputEntries is null || data.InputEntries.Count <= 0)
                return;

            List<TimeEntry> deepCopyEntriesList = new List<TimeEntry>();
            for (int i = 0; i < data.InputEntries.Count; i++)
            {
                deepCopyEntriesList.Add(new TimeEntry(data.InputEntries[i]));
            }

            data.InputEntries = deepCopyEntriesList;
        }
    }
}
