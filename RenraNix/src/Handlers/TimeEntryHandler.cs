/*
 * Manages time entries for the tracker UI: it checks whether entries may be deleted, duplicated or
 * continued, sends new or changed entries to the server, and builds the WPF list of periods, days
 * and entry rows. Online work goes through UserHandler, while offline work goes to the local store
 * through localDataHandler, which marks entries INSERT, UPDATE or DELETE. SyncTimeEntriesAsync
 * later sends those marked entries and sets them back to NONE. Entries that fail required-field
 * checks are kept in a separate error store that LoadEntriesWithErrors and
 * TrySyncErrorEntriesAsync read back. Rendered row view models and the title controls of the
 * current period and of today are kept so that later tag, client, task, project, theme and timer
 * changes reach the visible rows.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Garlelio.Shared.Enums;
using Garlelio.Shared.Exceptions;
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Logger;
using Garlelio.Shared.Model;
using Garlelio.Shared.Model.Base;
using Garlelio.Shared.Model.Config;
using Garlelio.Shared.Model.TimeEntryPutRequests;
using Garlelio.Shared.Signing;
using RenraNix.Controls.TimeEntries;
using RenraNix.DispatcherWrapper;
using RenraNix.Extensions;
using RenraNix.Handlers.Base;
using RenraNix.Handlers.Interfaces;
using RenraNix.Helpers;
using RenraNix.Localization;
using RenraNix.ScreenshotRecording;
using RenraNix.View.Modals;
using RenraNix.ViewModels;
using RenraNix.ViewModels.Base;
using RenraNix.ViewModels.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using static RenraNix.ViewModels.Base.ViewModelBase;

namespace RenraNix.Handlers
{
    /// <summary>
    /// Many members read TimeTrackerViewModel (IsOffline, CurrentTimeEntry, IsStarted) without a
    /// null check, so it must be assigned before those calls. RenderTimeEntries and
    /// TrySyncErrorEntriesAsync instead return early when it is missing.
    /// </summary>
    public class TimeEntryHandler : RenraNixHandlerBase, ITimeEntryHandler, ITimeTrackerViewModelAware, IThemeAware
    {
        #region private members

        /// <summary>
        /// The semaphore is static, so every handler instance shares it and allows only one
        /// non-shutdown send at a time. Sends flagged FromShutdownEvent skip it entirely, which
        /// also includes the offline and error-entry syncs below.
        /// </summary>
        private static readonly SemaphoreSlim _sendTimeEntrySemaphore = new SemaphoreSlim(initialCount: 1, maxCount: 1);
        private readonly IHttpErrorHandler httpErrorHandler;

        private readonly ILocalDataHandler localDataHandler;

        // Wrapper used to marshal UI updates to the dispatcher
        private readonly IDispatcherWrapper dispatcherWrapper;

        private readonly IPomodoroBreakEntriesHandler pomodoroBreakEntriesHandler;

        /// <summary>
        /// This is set during rendering to the title control of the period named "this month" or
        /// "this week total", and UpdateRecentPeriodTime adds the running timer offset to its
        /// total.
        /// </summary>
        private PeriodTitleControl _mostRecentPeriodTitleControl;

        /// <summary>
        /// This is set during rendering to the day title shown as "today". It receives the same
        /// running-timer offset as the most recent period title.
        /// </summary>
        private DayTitleControl _todayTitleControl;

        private ITimeTrackerViewModel _timeTrackerViewModel;
        /// <summary>
        /// Gets or sets the time tracker view model.
        /// </summary>
        /// <value>The time tracker view model.</value>
        public ITimeTrackerViewModel TimeTrackerViewModel
        {
            get { return _timeTrackerViewModel; }
            // Assigning a view model subscribes to its discard and timer-tick events, so the
            // period and today totals follow the running timer. A null value is stored but nothing
            // is subscribed.
            set
            {
                _timeTrackerViewModel = value;
                if (_timeTrackerViewModel != null)
                {
                    _timeTrackerViewModel.EntryDiscarded += OnEntryDiscarded;
                    _timeTrackerViewModel.TimerTimeChanged += OnTimerTimeChanged;
                }
            }
        }

        /// <summary>
        /// The list of all <see cref="TimeEntryControlViewModel"/>s that we have in the UI right now.
        /// </summary>
        private readonly List<ITimeEntryControlViewModel> _timeEntryControlViewModels = new List<ITimeEntryControlViewModel>();
        /// <summary>
        /// This exposes the live list that RenderTimeEntries clears and refills, so callers see
        /// whatever the latest render produced.
        /// </summary>
        public List<ITimeEntryControlViewModel> TimeEntryControlViewModels => _timeEntryControlViewModels;

        /// <summary>
        /// The list of all <see cref="PeriodTitleControl"/>s that are currently rendered.
        /// </summary>
        private readonly List<PeriodTitleControl> _periodTitleControls = new List<PeriodTitleControl>();
        #endregion

        /// <summary>
        /// This is cleared and refilled on each offline delete with the ids of deleted entries that
        /// already held a pending UPDATE. Those are edits made offline to server entries that are
        /// now being deleted.
        /// </summary>
        public List<string> DeletedTimeEntriesThatAreUpdatedInOfflineIds { get; private set; } = new List<string>();

        public TimeEntryHandler(
            IUserHandler userHandler,
            IHttpErrorHandler httpErrorHandler,
            IThemeHandler themeHandler,
            IPomodoroBreakEntriesHandler pomodoroBreakEntriesHandler,
            ILocalDataHandler localDataHandler,
            IDispatcherWrapper dispatcherWrapper) : base(userHandler)
        {
            this.httpErrorHandler = httpErrorHandler;
            this.localDataHandler = localDataHandler;
            this.pomodoroBreakEntriesHandler = pomodoroBreakEntriesHandler;
            this.dispatcherWrapper = dispatcherWrapper;
            // Theme changes are only forwarded when a theme handler is given; without one the rows
            // keep their theme until a re-render.
            if (themeHandler != null)
            {
                themeHandler.ThemeHasChanged += ThemeChanged;
            }
        }

        public bool CanContinueTimeEntry(TimeEntry timeEntry)
        {
            // Continuing requires an existing entry with no missing required fields; a null entry
            // cannot be continued.
            return timeEntry != null && !timeEntry.HasMissingRequiredFields;
        }

        /// <summary>
        /// The parameter is one id or several ids joined by '|'. Every id must match a locally
        /// loaded entry that the current user may edit. For example, "a|b" where b is not loaded
        /// returns false even if a is editable.
        /// </summary>
        public bool CanDeleteTimeEntry(object param)
        {
            if (param == null || string.IsNullOrWhiteSpace(param.ToString())) return false;

            var ids = param.ToString()?.Split('|');
            if (ids == null || ids.Length == 0) return false;

            foreach (var id in ids)
            {
                var timeEntryToCheckIfDeleteIsAllowed = localDataHandler.DataContainer.Data?.timeEntriesList?.FirstOrDefault(t => t.id == id);
                if (timeEntryToCheckIfDeleteIsAllowed == null) return false;

                if (timeEntryToCheckIfDeleteIsAllowed.IsReadonly(CurrentUser))
                {
                    return false;
                }
            }

            return true;
        }

        public bool CanDuplicateTimeEntry(object param)
        {
            // Duplicating needs manual mode enabled and a single id string. The entry must be in
            // the local list and must not be read-only for the current user.
            if (param == null || !ManualEnabled || string.IsNullOrWhiteSpace(param.ToString()))
            {
                return false;
            }

            var timeEntryToCheckIfCanBeDuplicated = localDataHandler.DataContainer.Data?.timeEntriesList?.FirstOrDefault(t => t.id == (string)param);
            if (timeEntryToCheckIfCanBeDuplicated == null) return false;

            return !timeEntryToCheckIfCanBeDuplicated.IsReadonly(CurrentUser);
        }

        /// <summary>
        /// Copies the project (through SetProject), task, tags, type, billable flag and custom
        /// field values onto the target. The description, id and time interval of the target are
        /// left unchanged. A null source or target is ignored.
        /// </summary>
        public void CopyProperties(TimeEntry copyFromEntry, TimeEntry copyToEntry)
        {
            if (copyFromEntry == null || copyToEntry == null) return;

            copyToEntry.billable = copyFromEntry.billable;
            copyToEntry.SetProject(copyFromEntry.project);
            copyToEntry.type = copyFromEntry.type;

            copyToEntry.task = copyFromEntry.task;
            copyToEntry.tags = copyFromEntry.tags;
            copyToEntry.customFieldValues = copyFromEntry.customFieldValues;
        }

        /// <summary>
        /// Prepares an entry that could not be sent so a later sync picks it up. New entries are
        /// marked INSERT and existing ones UPDATE. A missing user or workspace id is filled from
        /// the current context, and the entry is upserted into the local store in its time zone.
        /// </summary>
        private async Task PersistEntryForOfflineSyncAsync(TimeEntry entry, bool switchToOffline)
        {
            if (entry == null) return;

            entry.SetSaveOperation(
                entry.IsNew() ? SaveOperation.INSERT : SaveOperation.UPDATE
            );

            entry.userId ??= CurrentUser?.id;
            entry.workspaceId ??= ActiveWorkspace?.id;

            localDataHandler.UpsertTimeEntry(new UpsertEntryConfig(entry, CurrentApprovalPeriod, CurrentUser, entry.GetEntryTimeZone(ActiveWorkspace?.workspaceSettings)));

            // The switch to offline mode only happens when asked and when the view model is
            // currently online, so repeated failures do not toggle it again.
            if (switchToOffline && TimeTrackerViewModel is { IsOffline: false })
            {
                await TimeTrackerViewModel.SetIsOfflineAsync(true);
            }
        }

        /// <summary>
        /// Wraps SendTimeEntryRequestAsync so that a connectivity failure stores the entry locally
        /// instead of losing it. It returns the server id on success and the local entry id after
        /// queuing. Any other failure returns the value from the send unchanged, and a null config
        /// returns an empty string.
        /// </summary>
        public async Task<string> SendTimeEntryOrQueueOfflineAsync(SendEntryConfig config)
        {
            if (config is null) return string.Empty;

            var entry = config.TimeEntry;
            // Whether the entry is new is captured before sending, because a successful send
            // writes the server id into the entry. The value is then passed to both connectivity
            // checks.
            var requireNeverDelivered = entry.IsNew();
            // The send start time is used to tell a fresh error apart from an older one. An error
            // recorded before this moment belongs to an earlier request and does not trigger
            // queuing.
            var sentAtUtc = DateTime.UtcNow;

            try
            {
                var id = await SendTimeEntryRequestAsync(config);

                // A non-empty id means the entry was saved online.
                // An empty id is only queued offline when the last error of this
                // send was a connectivity failure that the error handler swallowed.
                if (!string.IsNullOrWhiteSpace(id) || entry.IsEntityArchived)
                {
                    return id;
                }

                var lastError = config.HttpErrorHandler?.LastErrorReponseData;
                // All three conditions must fail before queuing. For example, if the last error
                // arrived before sentAtUtc, it belongs to an earlier request and the empty id is
                // returned as is, without storing the entry offline.
                if (lastError is null
                    || lastError.ReceivedAtUtc < sentAtUtc
                    || !lastError.IsConnectivityFailure(requireNeverDelivered))
                {
                    return id;
                }

                GarlelioLogger.AddWarning(
                    $"Send failed due to connectivity and its error was swallowed by the " +
                    $"error handler. Queuing entry {entry.id} for offline sync.");
            }
            catch (HttpWrapperException ex) when (ex.IsConnectivityFailure(requireNeverDelivered))
            {
                GarlelioLogger.AddWarning(
                    $"Send failed due to connectivity. Queuing entry {entry.id} for offline sync.");
            }

            // During shutdown the entry is still stored locally, but the view model is not
            // switched to offline mode.
            await PersistEntryForOfflineSyncAsync(entry, switchToOffline: !config.FromShutdownEvent);
            return entry.id;
        }

        /// <summary>
        /// Deletes one or multiple time entries. When user is in online mode, it sends a DELETE request to API, otherwise it marks the entry as deleted in local database.
        /// </summary>
        /// <param name="entryIdsToBeDeleted">The list of Entry IDs to be deleted</param>
        /// <param name="deletedEntries">If success, list of deleted entries will be returned in this list</param>
        /// <returns>Returns a <see cref="Task"/> that completes when the delete operation is done.</returns>
        public async Task DeleteTimeEntriesAsync(string[] entryIdsToBeDeleted, List<TimeEntry> deletedEntries)
        {
            // The finally block runs after every path, including the early return and a caught
            // error. It removes from the local store each collected entry whose SaveOperation is
            // not DELETE.
            try
            {
                // Only the first id is looked up here. When that entry is flagged for missing
                // required fields, all listed entries are collected as deleted with no server
                // call. The finally block then removes them from the local store, since their
                // SaveOperation is not DELETE.
                if (localDataHandler.DataContainer.Data?.timeEntriesList?.FirstOrDefault(x => x.id == entryIdsToBeDeleted.FirstOrDefault())?.HasMissingRequiredFields == true)
                {
                    foreach (var entryId in entryIdsToBeDeleted)
                    {
                        var entryToDelete = localDataHandler.DataContainer.Data?.timeEntriesList?.FirstOrDefault(e => e.id == entryId);
                        if (entryToDelete != null)
                        {
                            deletedEntries.Add(
                                new TimeEntry(entryToDelete)
                            );
                        }
                    }
                    return;
                }

                bool success = false;
                // Online, a single id uses the single-delete call and several ids use the bulk
                // call. Local copies are only collected, and their period totals adjusted, when
                // the server reports success.
                if (TimeTrackerViewModel.IsOffline == false)
                {
                    if (entryIdsToBeDeleted.Length == 1)
                    {
                        success = await UserHandler.DeleteTimeEntry(entryIdsToBeDeleted[0], ActiveWorkspace?.id, CreateDefaultApiConfigData(httpErrorHandler));
                    }
                    else
                    {
                        success = await UserHandler.DeleteTimeEntries(entryIdsToBeDeleted, ActiveWorkspace?.id, CurrentUser.id, CreateDefaultApiConfigData(httpErrorHandler));
                    }

                    if (success == false)
                    {
                        GarlelioLogger.AddWarning($"Time entry/entries (count:{entryIdsToBeDeleted.Length}) failed to delete on the server. Ids {string.Join(',', entryIdsToBeDeleted)}");
                    }
                    else
                    {
                        foreach (var entryId in entryIdsToBeDeleted)
                        {
                            var entryToDelete = localDataHandler.DataContainer.Data?.timeEntriesList?.FirstOrDefault(e => e.id == entryId);
                            if (entryToDelete != null)
                            {
                                deletedEntries.Add(
                                    new TimeEntry(entryToDelete)
                                );

                                // The true argument is passed so the period total is updated for
                                // the removed entry. It runs before the finally block removes the
                                // entry from the local list.
                                localDataHandler.DataContainer.Data.UpdateEntryPeriodTotal(
                                    entryToDelete,
                                    true,
                                    CurrentUser,
                                    CurrentApprovalPeriod,
                                    entryToDelete.GetEntryTimeZone(ActiveWorkspace?.workspaceSettings));
                            }
                        }
                    }
                }
                else
                {
                    // don't check for success value in offline mode, simply delete from local db
                    DeletedTimeEntriesThatAreUpdatedInOfflineIds.Clear();

                    // Unlike in online mode, Entities were not actually deleted from the server. localDataHandler will sync the state once connection is back.
                    foreach (var entryId in entryIdsToBeDeleted)
                    {
                        var entryToDelete = localDataHandler.DataContainer.Data?.timeEntriesList?.FirstOrDefault(e => e.id == entryId);
                        if (entryToDelete != null)
                        {
                            deletedEntries.Add(
                                new TimeEntry(entryToDelete)
                            );

                            // Entries never saved on the server are collected with their current
                            // SaveOperation, so the finally block removes them locally. Saved
                            // entries are marked DELETE in both the stored entry and the returned
                            // copy, so they stay in the local store until sync sends the server
                            // delete.
                            if (entryToDelete.IsNew() == false)
                            {
                                if (entryToDelete.SaveOperation == SaveOperation.UPDATE)
                                {
                                    DeletedTimeEntriesThatAreUpdatedInOfflineIds.Add(entryToDelete.id);
                                }

                                entryToDelete.SaveOperation = SaveOperation.DELETE;
                                // The copy made just above has to carry DELETE as well, because
                                // the finally block filters on the returned copies and not on the
                                // stored entries.
                                deletedEntries.Last().SaveOperation = SaveOperation.DELETE;
                            }

                            localDataHandler.DataContainer.Data.UpdateEntryPeriodTotal(
                                entryToDelete,
                                true,
                                CurrentUser,
                                CurrentApprovalPeriod,
                                entryToDelete.GetEntryTimeZone(ActiveWorkspace?.workspaceSettings));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed; the caller sees only what was added to
                // deletedEntries before the failure.
                Garlelio.Shared.Logger.GarlelioLogger.AddError(ex);
            }
            finally
            {
                if (deletedEntries != null && deletedEntries.Count > 0)
                {
                    // Entries marked DELETE are excluded so the pending offline deletion survives
                    // for SyncTimeEntriesAsync. All others, whether deleted online or never saved,
                    // are dropped and the store is saved.
                    localDataHandler.RemoveEntries(
                        deletedEntries
                            .Where(x => x.SaveOperation != SaveOperation.DELETE)
                            .Select(x => x.id)
                            .ToList(),
                        save: true
                    );
                }
            }
        }

        /// <summary>
        /// Sends the time entry request. This will add a new time entry if the time entry does not contain an ID, or it will update an existing time entry (PUT request), if the time entry contains an ID
        /// </summary>
        /// <param name="config">Specifies request config data that will contain parameters used to gather additional data required for requests.</param>
        /// <returns>Returns the ID of the saved time entry, or an empty string if the request did not succeed.</returns>
        public async Task<string> SendTimeEntryRequestAsync(SendEntryConfig config)
        {
            // The entry is created when it has no id and updated when it has one. On success the
            // server's id, lock state and time interval are written back into config.TimeEntry and
            // the id is returned. Failures return an empty string, except HttpWrapperException,
            // which is rethrown.
            if (config is null)
            {
                return string.Empty;
            }

            try
            {
                // The semaphore is only awaited for non-shutdown sends. The finally block uses the
                // same condition, so a release always pairs with an earlier wait.
                if (!config.FromShutdownEvent)
                {
                    await _sendTimeEntrySemaphore.WaitAsync();
                }

                return await PerformHandlerActionWithResultAsync(async () =>
                {
                    // A prebuilt request in the config takes priority. Otherwise the request is
                    // built from the entry, the current user, the workspace and the entry's own
                    // EntryAction.
                    var request = config.PredefinedTimeEntryRequest ?? config.TimeEntry.CreateTimeEntryRequest(CurrentUser, ActiveWorkspace, config.TimeEntry.EntryAction);
                    // Entries on archived entities are not sent. An info modal is started without
                    // awaiting it, and an empty id is returned; SendTimeEntryOrQueueOfflineAsync
                    // returns early for such entries without queuing them.
                    if (config.TimeEntry.IsEntityArchived)
                    {
                        GarlelioWindow.OpenNewInfoModalSafeAsync(
                            GarlelioWindow.TimeTrackerWindow,
                            new BaseModalData(
                                subtitle: LocalizationStrings.Error,
                                message: LocalizationStrings.RequiredFieldsAreMissing ?? "",
                                okButtonText: LocalizationStrings.Ok
                            )
                        );

                        return string.Empty;
                    }

                    // A signature is generated from the request only for forced-timer sends;
                    // otherwise the config is created with a null signature.
                    GarlelioSignature signature = config.ForceTimer ? SignatureGenerator.GetSignature(request) : null;
                    ApiCallConfig configData;
                    if (config.FromShutdownEvent)
                    {
                        configData = CreateDefaultApiConfigData(config.HttpErrorHandler, signature, false, RetryData.NoRetry, RetryData.NoRetry);
                        // During shutdown the request doesn't wait for the request semaphore,
                        // isn't retried and uses a short timeout.
                        configData.WaitForSemaphore = false;
                        configData.Timeout = TimeSpan.FromSeconds(2.5);
                    }
                    else
                        configData = CreateDefaultApiConfigData(config.HttpErrorHandler, signature);

                    // Any result that is not a TimeEntryResponse, including null, counts as a
                    // failure and returns an empty id without changing the entry.
                    if (await UserHandler.EntryActionAsync(request, ActiveWorkspace?.id, ActiveWorkspace?.workspaceSettings?.timeViewMode, configData) is not TimeEntryResponse response)
                        return string.Empty;

                    config.TimeEntry.id = response.id;
                    config.TimeEntry.isLocked = response.isLocked;
                    // The time interval from the server replaces the local one only when the
                    // response has one; otherwise the local start and end are kept.
                    if (response.timeInterval != null)
                    {
                        config.TimeEntry.timeInterval = response.timeInterval;
                    }

                    return config.TimeEntry.id;
                }, string.Empty);
            }
            catch (Exception ex)
            {
                // HttpWrapperException is passed on so the caller can decide
                // whether the entry has to be queued for offline sync.
                // Other exceptions are swallowed.
                if (ex is HttpWrapperException)
                {
                    throw;
                }
                return string.Empty;
            }
            finally
            {
                if (!config.FromShutdownEvent)
                {
                    _sendTimeEntrySemaphore.ReleaseSafe();
                }
            }
        }

        /// <summary>
        /// All work is posted to the UI dispatcher. The host gets one stack panel per period
        /// holding a period title and a panel of days, and each day holds an optional day title
        /// followed by entry rows. The title-control and view-model fields are rebuilt so later
        /// updates reach the new rows.
        /// </summary>
        public void RenderTimeEntries(StackPanel entriesHostControl, IList<PeriodEntry> periodEntriesToRender)
        {
            dispatcherWrapper.InvokeAsync(Application.Current, () =>
            {
                try
                {
                    // clear time entry view models that we ever have created before
                    // they will be recreated while rendering
                    _timeEntryControlViewModels.Clear();
                    _periodTitleControls.Clear();

                    // The lists and the host are cleared before this early return, so an empty
                    // render also leaves no stale view models or rows behind. Note that a null
                    // period list gets past this check.
                    entriesHostControl?.Children.Clear();
                    if (entriesHostControl == null || TimeTrackerViewModel == null || periodEntriesToRender?.Count == 0) return;

                    _mostRecentPeriodTitleControl = null;
                    _todayTitleControl = null;
                    // Both tracked title controls were reset above, so a list without a matching
                    // period or "today" day leaves them null, and timer ticks then update nothing.
                    for (var i = 0; i < periodEntriesToRender.Count; i++)
                    {
                        var periodEntry = periodEntriesToRender[i];

                        var periodWrapper = new StackPanel();

                        var periodTitleControl = new PeriodTitleControl
                        {
                            PeriodEntry = periodEntry
                        };

                        // Only the first period gets a bottom margin, and only when it is the
                        // unsynchronized block. Later periods get a 10-unit top margin that
                        // separates them from the one above.
                        if (i == 0)
                        {
                            periodTitleControl.Margin = periodEntry.IsNotSynchronizedPeriod ? new Thickness(0, 0, 0, 10) : new Thickness(0, 0, 0, 0);
                        }
                        else
                        {
                            periodTitleControl.Margin = new Thickness(0, 10, 0, 0);
                        }

                        // The title is matched to localized text without regard to case. If
                        // several periods match, the last one rendered becomes the tracked
                        // control.
                        if (periodEntry.title?.Equals(LocalizationStrings.ThisMonth, StringComparison.OrdinalIgnoreCase) == true || periodEntry.title?.Equals(LocalizationStrings.ThisWeekTotal, StringComparison.OrdinalIgnoreCase) == true)
                        {
                            _mostRecentPeriodTitleControl = periodTitleControl;
                        }

                        periodWrapper.Children.Add(periodTitleControl);

                        _periodTitleControls.Add(periodTitleControl);

                        var daysWrapper = new StackPanel();
                        foreach (var dayEntry in periodEntry.days)
                        {
                            var dayWrapper = new StackPanel();

                            // Days with no entries are skipped entirely, so no empty day panel or
                            // title is added.
                            if (dayEntry.Entries?.Count > 0)
                            {
                                // Days in the unsynchronized period get no day title, so their
                                // entries appear directly under the period title.
                                if (!periodEntry.IsNotSynchronizedPeriod)
                                {
                                    var dayTitleControl = new DayTitleControl
                                    {
                                        DayEntry = dayEntry
                                    };

                                    if (dayEntry.Title?.Equals(LocalizationStrings.Today, StringComparison.OrdinalIgnoreCase) == true)
                                    {
                                        _todayTitleControl = dayTitleControl;
                                    }

                                    dayWrapper.Children.Add(dayTitleControl);
                                }


                                foreach (var entry in dayEntry.Entries)
                                {
                                    // if group similar entriesis disabled
                                    if (CurrentUser.settings.groupSimilarEntriesDisabled)
                                    {
                                        foreach (TimeEntry timeEntry in entry.Items)
                                        {
                                            var timeEntryControl = new TimeEntryControl(new TimeEntryControlViewModel(TimeTrackerViewModel, this, App.ServiceProvider.GetService<IDetailsWindowHandler>(), localDataHandler, pomodoroBreakEntriesHandler, App.ServiceProvider.GetService<ISplitEntryHandler>())
                                            {
                                                // set one timpe enty per control
                                                TimeEntries = [timeEntry]
                                            });

                                            dayWrapper.Children.Add(timeEntryControl);
                                            // Each row's view model is recorded so that tag,
                                            // client, task, project, theme and time-format changes
                                            // can be forwarded to it later.
                                            _timeEntryControlViewModels.Add(timeEntryControl.DataContext as ITimeEntryControlViewModel);
                                        }
                                    }
                                    else
                                    {
                                        var timeEntryControl = new TimeEntryControl(
                                            new TimeEntryControlViewModel(TimeTrackerViewModel, this, App.ServiceProvider.GetService<IDetailsWindowHandler>(), localDataHandler, pomodoroBreakEntriesHandler, App.ServiceProvider.GetService<ISplitEntryHandler>())
                                            {
                                                // set all entries to an entry control if grouping entries are enabled, otheriwse every entry has its own control
                                                TimeEntries = entry.Items
                                            });

                                        dayWrapper.Children.Add(timeEntryControl);
                                        _timeEntryControlViewModels.Add(timeEntryControl.DataContext as ITimeEntryControlViewModel);
                                    }
                                }

                                daysWrapper.Children.Add(dayWrapper);
                            }
                        }

                        periodWrapper.Children.Add(daysWrapper);
                        entriesHostControl.Children.Add(periodWrapper);
                    }
                }
                catch (Exception ex)
                {
                    // An exception stops the render partway; the periods added so far stay in the
                    // host and the error is logged.
                    GarlelioLogger.AddError(ex);
                }
            });
        }

        /// <summary>
        /// Searches descriptions of past entries. An empty query returns an empty list at once.
        /// Text longer than 3000 characters is cut to its first 3000 before searching. Offline
        /// searches the local store, and online asks the server with the URL-encoded text.
        /// </summary>
        public Task<List<TimeEntrySearchResult>> SearchForTimeEntriesAsync(string searchText)
        {
            if (string.IsNullOrEmpty(searchText))
            {
                return Task.FromResult(new List<TimeEntrySearchResult>()); //no text => no results
            }
            if (searchText.Length > 3000)
            {
                searchText = searchText.Substring(0, 3000);
            }

            return PerformHandlerActionWithResultAsync(async () =>
            {
                if (TimeTrackerViewModel.IsOffline)
                {
                    // Running entries and entries without a description are left out, and the
                    // match ignores case. For example, "meet" matches "Team Meeting".
                    var allData = localDataHandler?.DataContainer?.Data?.timeEntriesList?.Where(e => !e.IsRunning() && e.description != null && e.description.Contains(searchText, StringComparison.InvariantCultureIgnoreCase));
                    if (allData == null) return [];

                    List<TimeEntrySearchResult> searchResults = [];
                    foreach (var entry in allData)
                    {
                        var searchResult = new TimeEntrySearchResult()
                        {
                            id = entry.id,
                            description = entry.description,
                        };

                        // Project, client and task data are copied only for a non-empty project,
                        // and task data only under such a project. Entries without a project
                        // produce results with only the description and tags.
                        if (entry.project != null && !entry.project.IsEmptyElement())
                        {
                            searchResult.projectBillable = entry.project.billable;
                            searchResult.projectColor = entry.project.color;
                            searchResult.projectId = entry.project.id;
                            searchResult.projectName = entry.project.name;
                            searchResult.clientId = entry.project.clientId;
                            searchResult.clientName = entry.project.clientName;
                            searchResult.client = entry.project.client;
                            if (entry.task != null && !entry.task.IsEmptyElement())
                            {
                                searchResult.taskId = entry.task.id;
                                searchResult.taskName = entry.task.name;
                            }
                        }

                        if (entry.tags != null)
                        {
                            searchResult.tags = entry.tags;
                        }

                        // Offline results have no separate billable rule, so the project's
                        // billable flag is used as the suggested billable value.
                        searchResult.billableBasedOnCurrentTaskAndProject = searchResult.projectBillable;

                        // Results equal by IsEqualTo are added once, so many past entries with the
                        // same details give one suggestion.
                        if (!searchResults.Any(x => x.IsEqualTo(searchResult)))
                        {
                            searchResults.Add(searchResult);
                        }
                    }

                    return searchResults;
                }
                else
                {
                    return await UserHandler.GetTimeEntriesSearch(ActiveWorkspace?.id, StringUtil.UrlEncode(searchText), CreateDefaultApiConfigData(httpErrorHandler));
                }
            }, []);
        }

        /// <summary>
        /// Fills an entry from a chosen search result: description, project, task, tags and
        /// billable flag. Errors are logged and leave the entry partly filled.
        /// </summary>
        public void SetupTimeEntryFromSearchResult(TimeEntry timeEntry, TimeEntrySearchResult timeEntrySearchResult, IList<Project> allProjects)
        {
            try
            {
                timeEntry.description = timeEntrySearchResult.description;

                if (!string.IsNullOrEmpty(timeEntrySearchResult.projectId))
                {
                    // Projects in the favorites section are skipped so that the regular project
                    // object is used. When none is found, a project is built from the result's
                    // stored fields.
                    var activeProject = allProjects?.FirstOrDefault(x => x.id == timeEntrySearchResult.projectId && !x.IsInFavoritesSection);
                    if (activeProject == null)
                    {
                        // when offline setup project with data that was available when user has been last online
                        timeEntry.SetProject(new Project
                        {
                            id = timeEntrySearchResult.projectId,
                            name = timeEntrySearchResult.projectName,
                            billable = timeEntrySearchResult.projectBillable,
                            color = timeEntrySearchResult.projectColor,
                            clientId = timeEntrySearchResult.clientId,
                            clientName = timeEntrySearchResult.clientName,
                            client = timeEntrySearchResult.client,
                        });
                    }
                    else
                    {
                        timeEntry.SetProject(activeProject);
                    }
                }
                else
                {
                    timeEntry.SetProject(null);
                }

                // A task is kept only when the result has both a task id and a project id. The
                // task is looked up in the project just set, and a stand-alone task object is
                // built from the result's fields when it is not found there.
                if (string.IsNullOrEmpty(timeEntrySearchResult.taskId) || string.IsNullOrEmpty(timeEntrySearchResult.projectId))
                {
                    timeEntry.task = null;
                }
                else
                {
                    var currentTask = timeEntry.project.tasks?.FirstOrDefault(x => x.id == timeEntrySearchResult.taskId);
                    if (currentTask == null)
                    {
                        // when offline setup task with data that was available when user has been last online
                        timeEntry.task = new GarlelioTask
                        {
                            id = timeEntrySearchResult.taskId,
                            name = timeEntrySearchResult.taskName,
                            status = "ACTIVE",
                            projectId = timeEntry.projectId
                        };
                    }
                    else
                    {
                        timeEntry.task = currentTask;
                    }
                }

                timeEntry.tags = timeEntrySearchResult.tags;

                timeEntry.billable = timeEntrySearchResult.billableBasedOnCurrentTaskAndProject;
            }
            catch (Exception ex)
            {
                GarlelioLogger.AddError(ex, $"SetupTimeEntryFromSearchResult failed for entry with description {timeEntry?.description} and id {timeEntry?.id}");
            }
        }

        /// <summary>
        /// Sends every locally unsaved entry to the server, one at a time and in list order. Each
        /// entry ends with SaveOperation NONE, even when it was skipped, flagged or failed, because
        /// the reset is in the finally block.
        /// </summary>
        public async Task SyncTimeEntriesAsync(IScreenshotsFeature screenshotsFeature)
        {
            // Indexes are taken before the loop and the list is read by index each time, so
            // entries must not be added to or removed from the list during the sync.
            var newEntryIndexes = localDataHandler.DataContainer.Data?.timeEntriesList?.GetIndexes(x => x != null && x.IsUnsaved());
            if (newEntryIndexes == null || newEntryIndexes.Count == 0) return;

            var screenshotsConfig = ActiveWorkspace?.workspaceSettings;
            bool forceTags = screenshotsConfig != null && screenshotsConfig.forceTags;
            bool forceTasks = screenshotsConfig != null && screenshotsConfig.forceTasks;
            bool forceProjects = screenshotsConfig != null && screenshotsConfig.forceProjects;

            // The cache maps a project id to the permission result, so each project is checked on
            // the server at most once per sync, however many entries use it.
            Dictionary<string, bool> currentUserHasPermissionForProject = [];
            GarlelioLogger.AddDebug($"Syncing {newEntryIndexes.Count} offline entries");

            // The server's running entry decides whether the locally running entry may be sent; a
            // null result lets it through.
            var runningEntry = await UserHandler?.GetActiveEntry(ActiveWorkspace?.id, CurrentUser?.id, CreateDefaultApiConfigData(null));

            TimeEntry runningEntryCopy = runningEntry;

            int skipped = 0;

            for (int position = 0; position < newEntryIndexes.Count; position++)
            {
                var newEntryIndex = newEntryIndexes[position];
                TimeEntry timeEntry = localDataHandler.DataContainer?.Data?.timeEntriesList[newEntryIndex];
                try
                {
                    // Every synced entry is sent as a manual add, whatever action created it
                    // offline.
                    timeEntry.EntryAction = EntryAction.MANUAL_ADD;

                    string oldId = string.Empty;
                    string newId = timeEntry.id;

                    bool currentRunningTimeEntryNeedsToBeModified = TimeTrackerViewModel.CurrentTimeEntry?.id == timeEntry.id;

                    /* Scenarios when we don't want to sync the entry */

                    /* Current running entry does exist in the DB and Running entry from the server is not null*/
                    if (currentRunningTimeEntryNeedsToBeModified && runningEntryCopy != null)
                    {
                        continue;
                    }

                    /* Entry has missing required fields (so no point of sending invalid data to the server), unless it is the running entry or it is marked for deletion */
                    if (TimeEntryHandler.CheckIfHasMissingRequiredFields(timeEntry, forceProjects, forceTasks, forceTags) && !currentRunningTimeEntryNeedsToBeModified && timeEntry.SaveOperation != SaveOperation.DELETE)
                    {
                        AddEntryToEntriesWithErrorsList(timeEntry);
                        continue;
                    }

                    switch (timeEntry.SaveOperation)
                    {
                        case SaveOperation.INSERT:
                        case SaveOperation.UPDATE:
                            if (!timeEntry.HasMissingRequiredFields || currentRunningTimeEntryNeedsToBeModified)
                            {
                                /* Scenario where entry was updated using projects handler. Note that TimeEntries doesn't store whole project object in the local db */
                                if (!string.IsNullOrWhiteSpace(timeEntry.projectId))
                                {
                                    // A cached false result removes the project from the entry
                                    // without asking the server again.
                                    if (currentUserHasPermissionForProject.TryGetValue(timeEntry.projectId, out var hasPermissionForProject))
                                    {
                                        if (hasPermissionForProject == false)
                                        {
                                            GarlelioLogger.AddWarning($"Project {timeEntry.project?.name} will be unassigned from the entry as current user doesn't have permission.");
                                            timeEntry.SetProject(null);
                                        }
                                    }
                                    else
                                    {
                                        // first validate that current user has permissions for this project, otherwise remove the project
                                        bool result = await UserHandler.HasPermissionForProject(ActiveWorkspace?.id, CurrentUser?.id, timeEntry.projectId, CreateDefaultApiConfigData(null));
                                        currentUserHasPermissionForProject.Add(timeEntry.projectId, result);

                                        if (result == false)
                                        {
                                            GarlelioLogger.AddWarning($"Project {timeEntry.project?.name} will be unassigned from the entry as current user doesn't have permission.");
                                            timeEntry.SetProject(null);
                                        }
                                    }
                                }

                                // Removing a project for lack of permission can break a
                                // required-project rule, so the entry is checked again here and
                                // moved to the error store.
                                if (!currentRunningTimeEntryNeedsToBeModified && forceProjects && string.IsNullOrWhiteSpace(timeEntry.projectId))
                                {
                                    /* Project is required but the entry has none, so it can't be sent. */
                                    timeEntry.HasMissingRequiredFields = true;
                                    AddEntryToEntriesWithErrorsList(timeEntry);
                                    continue;
                                }

                                // The shutdown-style config skips the shared semaphore and retries
                                // and uses a 2.5-second timeout. oldId receives the server id, or
                                // an empty string on failure.
                                oldId = await SendTimeEntryRequestAsync(new SendEntryConfig(timeEntry, null) { FromShutdownEvent = true });
                            }
                            break;
                        case SaveOperation.DELETE:
                            // Check if entry was new till it get's deleted. No external call is needed in this case.
                            if (timeEntry.IsNew() == false)
                            {
                                if (UserHandler != null)
                                {
                                    if (!await UserHandler.DeleteTimeEntry(timeEntry.id, ActiveWorkspace?.id, CreateDefaultApiConfigData(null)))
                                    {
                                        skipped++;
                                    }
                                }
                            }
                            break;
                    }

                    // This is called for every entry that reaches this point, passing the local id
                    // captured before sending and the id returned by the send. For a delete, that
                    // second id stays empty.
                    await screenshotsFeature?.ReplaceEntityIdForTemporaryDbItemsWithRealEntityIdAsync(newId, oldId);
                }
                catch (Exception ex)
                {
                    Garlelio.Shared.Logger.GarlelioLogger.AddError(ex, $"Entry with index {position} and id {timeEntry?.id} failed to sync");
                }
                finally
                {
                    localDataHandler.DataContainer.Data.timeEntriesList[newEntryIndex].SaveOperation = SaveOperation.NONE;
                }
            }

            // Only failed deletes count as skipped. For example, five unsaved entries with one
            // failed delete log "Synced 4/5 offline entries", even if an entry was moved to the
            // error store.
            Garlelio.Shared.Logger.GarlelioLogger.AddDebug($"Synced {newEntryIndexes.Count - skipped}/{newEntryIndexes.Count} offline entries");
        }

        /// <summary>
        /// Compares the two entries field by field and sends one PUT per changed field, returning
        /// the names of the fields sent. Null input returns an empty list without any call.
        /// </summary>
        public Task<List<string>> UpdateTimeEntryAsync(TimeEntry previousTimeEntry, TimeEntry newTimeEntry, ICustomFieldsHandler customFieldsHandler)
        {
            if (previousTimeEntry == null || newTimeEntry == null)
            {
                return Task.FromResult(new List<string>());
            }

            return PerformHandlerActionWithResultAsync(async () =>
            {
                var changedFields = new List<string>();

                if (previousTimeEntry.description != newTimeEntry.description)
                {
                    await UpdateTimeEntryFieldAsync(
                        entryId: newTimeEntry.id,
                        fieldName: "description",
                        changedFields: changedFields,
                        request: new DescriptionRequest
                        {
                            description = newTimeEntry.description
                        });
                }

                if (!CollectionsHelper.AreCollectionsEqual(
                    previousTimeEntry.tags,
                    newTimeEntry.tags,
                    (tag1, tag2) => tag1.id == tag2.id))
                {
                    await UpdateTimeEntryFieldAsync(
                        entryId: newTimeEntry.id,
                        fieldName: "tags",
                        changedFields: changedFields,
                        request: new TagsRequest
                        {
                            tagIds = [.. newTimeEntry.tags.Select(x => x.id)]
                        });
                }

                // A change of project or task is sent as one call. It is "projectAndTask" when the
                // new entry has a task and "project" alone otherwise, which also covers removing
                // the task.
                if (previousTimeEntry.projectId != newTimeEntry.projectId || previousTimeEntry.task?.id != newTimeEntry.task?.id)
                {
                    if (!string.IsNullOrWhiteSpace(newTimeEntry.task?.id))
                    {
                        await UpdateTimeEntryFieldAsync(
                            entryId: newTimeEntry.id,
                            fieldName: "projectAndTask",
                            changedFields: changedFields,
                            request: new ProjectAndTaskRequest
                            {
                                projectId = newTimeEntry.projectId,
                                taskId = newTimeEntry.task?.id
                            });
                    }
                    else
                    {
                        await UpdateTimeEntryFieldAsync(
                            entryId: newTimeEntry.id,
                            fieldName: "project",
                            changedFields: changedFields,
                            request: new ProjectRequest
                            {
                                projectId = newTimeEntry.projectId
                            });
                    }
                }

                // Times are compared only by hour, minute and second. A changed start with the
                // same end sends only the start, both changed send the full interval, and only a
                // changed end sends the end. For example, moving the start from 09:00 to 09:30
                // with the end still 10:00 sends "start".
                if (!DateTimeUtil.EqualsByHourMinutesAndSeconds(previousTimeEntry.timeInterval.start, newTimeEntry.timeInterval.start))
                {
                    // Helpers use local end time, which may differ significantly from original end time in case of different time zones.
                    // Ignore timezone information when comparing the end times. 
                    if (DateTimeUtil.EqualsByHourMinutesAndSeconds(previousTimeEntry.timeInterval.end, newTimeEntry.timeInterval.end))
                    {
                        await UpdateTimeEntryFieldAsync(
                            entryId: newTimeEntry.id,
                            fieldName: "start",
                            changedFields: changedFields,
                            request: new StartTimeRequest
                            {
                                start = newTimeEntry.timeInterval.start.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture)
                            });
                    }
                    else
                    {
                        await UpdateTimeEntryFieldAsync(
                            entryId: newTimeEntry.id,
                            fieldName: "timeInterval",
                            changedFields: changedFields,
                            request: new TimeIntervalRequest
                            {
                                start = newTimeEntry.timeInterval.start.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture),
                                end = newTimeEntry.timeInterval.end.Value.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture)
                            });
                    }
                }
                else
                {
                    // Helpers use local end time, which may differ significantly from original end time in case of different time zones.
                    // Ignore timezone information when comparing the end times.
                    if (!DateTimeUtil.EqualsByHourMinutesAndSeconds(previousTimeEntry.timeInterval.end, newTimeEntry.timeInterval.end))
                    {
                        await UpdateTimeEntryFieldAsync(
                            entryId: newTimeEntry.id,
                            fieldName: "end",
                            changedFields: changedFields,
                            request: new EndTimeRequest
                            {
                                end = newTimeEntry.timeInterval.end.Value.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture)
                            });
                    }
                }

                // Billable is also sent when the project or task changed, even if the flag is the
                // same. No billable call is made while billable is hidden.
                if (ShouldUpdateBillable(previousTimeEntry, newTimeEntry))
                {
                    await UpdateTimeEntryFieldAsync(
                        entryId: newTimeEntry.id,
                        fieldName: "billable",
                        changedFields: changedFields,
                        request: new BillableRequest
                        {
                            billable = newTimeEntry.billable
                        });
                }

                // Each modified custom field is sent as its own request. UpdateTimeEntryFieldAsync
                // records "custom-field" only once in the returned list.
                var modifiedCustomFields = customFieldsHandler.GetModifiedCustomFields(previousTimeEntry);
                foreach (var customField in modifiedCustomFields)
                {
                    await UpdateTimeEntryFieldAsync(
                        entryId: newTimeEntry.id,
                        fieldName: "custom-field",
                        changedFields: changedFields,
                        request: customField);
                }

                return changedFields;
            });
        }

        /// <summary>
        /// Returns true for blank text or text within the limit. Longer text returns false in every
        /// case. When an owner window is given, a warning modal is awaited first and the callback
        /// then gets the text cut to the limit. For example, 3005 characters with the default limit
        /// pass the first 3000 to the callback.
        /// </summary>
        public async Task<bool> ValidateTimeEntryDescription(string timeEntryDescription, Window warningModalOwner, BaseModalData modalData = null, Action<string> shortenedDescription = null, int maxDescriptionLength = 3000)
        {
            if (string.IsNullOrWhiteSpace(timeEntryDescription) || timeEntryDescription.Length <= maxDescriptionLength)
            {
                return true;
            }

            // Without an owner no modal is shown, the callback is not called, and only false is
            // returned.
            if (warningModalOwner == null)
            {
                return false;
            }

            var warningWindow = modalData == null
                ? new InfoModal(
                    LocalizationStrings.CannotSaveThisEntry,
                    LocalizationStrings.DescriptionUpTo3000Characters,
                    LocalizationStrings.Ok,
                    "Garlelio")
                : new InfoModal(modalData);
            warningWindow.Owner = warningModalOwner;
            await warningWindow.ShowModalAsync();

            shortenedDescription?.Invoke(timeEntryDescription[..maxDescriptionLength]);
            return false;
        }

        /// <summary>
        /// Sets up TimeTrackerViewModel.CurrentTimeEntry before a timer starts. A given entry
        /// replaces the current one. The entry then gets the current user, workspace, type, id
        /// rule, action, optional default project and a new time interval that starts now or at
        /// config.StartTime.
        /// </summary>
        public async Task PrepareCurrentEntryForStartingAsync(StartTimerConfig config, IProjectsHandler projectsHandler)
        {
            bool hasPredefinedEntry = config.TimeEntryToStart != null;

            if (hasPredefinedEntry)
            {
                TimeTrackerViewModel.CurrentTimeEntry = config.TimeEntryToStart;
            }

            TimeTrackerViewModel.CurrentTimeEntry.userId = CurrentUser?.id;
            TimeTrackerViewModel.CurrentTimeEntry.workspaceId = ActiveWorkspace?.id;

            // An explicit type in the config wins. A time-off entry stays time-off only for an
            // admin in a workspace with time off active, and becomes REGULAR otherwise. In all
            // other cases the type comes from the timer type and break mode.
            if (!string.IsNullOrWhiteSpace(config.PredefinedEntryType))
            {
                TimeTrackerViewModel.CurrentTimeEntry.type = config.PredefinedEntryType;
            }
            else if (TimeTrackerViewModel.CurrentTimeEntry.IsTimeOffEntry())
            {
                if (CurrentUser?.isAdmin != true || ActiveWorkspace?.IsTimeOffActive() != true)
                {
                    TimeTrackerViewModel.CurrentTimeEntry.type = "REGULAR";
                }
            }
            else
            {
                TimeTrackerViewModel.CurrentTimeEntry.type = config.TimerType.GetTimeEntryTypeByTimerType(IsBreakModeEnabled);
            }

            // When offline, or when there is no predefined entry, the id is cleared so the entry is saved as a new one.
            if (TimeTrackerViewModel.IsOffline || !hasPredefinedEntry)
            {
                TimeTrackerViewModel.CurrentTimeEntry.id = string.Empty;
            }

            // Only a fresh entry gets the START action. A break timer also sets the Pomodoro break
            // description here, so a given entry keeps its own description.
            if (!hasPredefinedEntry)
            {
                TimeTrackerViewModel.CurrentTimeEntry.EntryAction = EntryAction.START;
                if (config.TimerType == TimerType.BREAK)
                {
                    TimeTrackerViewModel.CurrentTimeEntry.description = LocalizationStrings.PomodoroBreak;
                }
            }

            if (config.SetDefaultProject && projectsHandler != null)
            {
                await projectsHandler.SetDefaultProjectToTimeEntryAsync(TimeTrackerViewModel.CurrentTimeEntry);
            }

            // The whole interval is replaced, so any earlier end is dropped. The time zone comes
            // from the given entry's interval, or from the user's settings when there is no given
            // entry.
            TimeTrackerViewModel.CurrentTimeEntry.timeInterval = new TimeInterval
            {
                start = config.StartTime ?? DateTimeUtil.CurrentUtcTime,
                timeZone = hasPredefinedEntry ? config.TimeEntryToStart.timeInterval?.timeZone : CurrentUser?.settings?.timeZone
            };
        }

        /// <summary>
        /// Returns true only when the entry, settings and handler are all given and no required
        /// field is missing. The missing field names go to the out list in the order description,
        /// project, tags, task, then custom fields.
        /// </summary>
        public bool ValidateTimeEntry(
            TimeEntry timeEntry,
            WorkspaceSettings workspaceSettings,
            ICustomFieldsHandler customFieldsHandler,
            out List<string> missingRequiredFieldNames
        )
        {
            missingRequiredFieldNames = [];
            if (timeEntry == null || workspaceSettings == null || customFieldsHandler == null)
            {
                return false;
            }

            // The custom fields handler tracks one entry at a time, so it is set up for this entry
            // before asking which required custom fields are empty.
            if (customFieldsHandler.CurrentTimeEntryId != timeEntry.id)
            {
                customFieldsHandler.SetupCustomFieldsForEntry(timeEntry);
            }

            // An entry with a null id has its task cleared before the task check. A required task
            // then always counts as missing for it.
            if(timeEntry?.id == null)
            {
                timeEntry.task = null;
            }

            if (workspaceSettings.forceDescription && string.IsNullOrWhiteSpace(timeEntry.description))
            {
                missingRequiredFieldNames.Add(LocalizationStrings.Description);
            }
            if (workspaceSettings.forceProjects && timeEntry.project is null)
            {
                // The project is reported under the workspace's custom project label, not under a
                // fixed localized string.
                missingRequiredFieldNames.Add(workspaceSettings.customLabels?.projectLabel);
            }
            if (workspaceSettings.forceTags)
            {
                if (timeEntry.tags == null || timeEntry.tags.Count == 0)
                {
                    missingRequiredFieldNames.Add(LocalizationStrings.Tag);
                }
            }
            if (workspaceSettings.forceTasks && timeEntry.task == null)
            {
                missingRequiredFieldNames.Add(workspaceSettings.customLabels.taskLabel);
            }

            List<string> requiredCustomFieldNames = customFieldsHandler.GetRequiredCustomFieldNamesThatAreNotPopulated();
            if (requiredCustomFieldNames != null && requiredCustomFieldNames.Count > 0)
            {
                missingRequiredFieldNames.AddRange(requiredCustomFieldNames);
            }

            return missingRequiredFieldNames is { Count: 0 };
        }

        /// <summary>
        /// Runs on the UI dispatcher. It renames the tag in every locally loaded entry that holds
        /// its id, then forwards the change to each rendered row view model.
        /// </summary>
        public void TagUpdated(GarlelioTag updatedTag)
        {
            dispatcherWrapper.InvokeAsync(Application.Current, () =>
            {
                var tagMatchingEntries = localDataHandler.DataContainer
                    ?.Data
                    ?.timeEntriesList
                    ?.Where(x => x.tags?.Count > 0);

                foreach (var entry in tagMatchingEntries)
                {
                    var tagForUpdating = entry.tags.FirstOrDefault(x => x.id == updatedTag.id);
                    if (tagForUpdating != null)
                        tagForUpdating.name = updatedTag.name;
                }

                if (_timeEntryControlViewModels?.Count > 0)
                    foreach (var controlVm in _timeEntryControlViewModels)
                    {
                        controlVm.TagUpdated(updatedTag);
                    }

            });
        }

        public void ClientUpdated(Garlelio.Shared.Model.Client updatedClient)
        {
            dispatcherWrapper.InvokeAsync(Application.Current, () =>
            {
                // The running entry is only touched when the timer is started and its project
                // belongs to the changed client. Its group name becomes "Favorites" for a favorite
                // project and the new client name otherwise.
                if (TimeTrackerViewModel.IsStarted)
                {
                    if (TimeTrackerViewModel.CurrentTimeEntry.project?.clientId == updatedClient.id)
                    {
                        TimeTrackerViewModel.CurrentTimeEntry.project?.client?.UpdateClientProperties(updatedClient);

                        TimeTrackerViewModel.CurrentTimeEntry.project.clientName = updatedClient.name;
                        TimeTrackerViewModel.CurrentTimeEntry.project.GroupName = TimeTrackerViewModel.CurrentTimeEntry.project.IsInFavoritesSection ? LocalizationStrings.Favorites : updatedClient.name;
                        TimeTrackerViewModel.UpdateDetailsForEntry(TimeTrackerViewModel.CurrentTimeEntry);
                    }
                }

                if (_timeEntryControlViewModels?.Count > 0)
                {
                    foreach (var controlVm in _timeEntryControlViewModels)
                    {
                        controlVm.ClientUpdated(updatedClient);
                    }
                }
            });
        }

        /// <summary>
        /// Runs on the UI dispatcher. Local entries are matched by both project id and task id,
        /// while the running entry is matched by task id alone, and rendered rows are then told of
        /// the change.
        /// </summary>
        public void TaskUpdated(GarlelioTask updatedTask)
        {
            dispatcherWrapper.InvokeAsync(Application.Current, () =>
            {
                // Renames the task of every entry in that project that holds this task id.
                var tasksForMatchingEntries = localDataHandler?.DataContainer?.Data?.timeEntriesList?.Where(x => x.HasTask() && x.projectId == updatedTask.projectId && x.task?.id == updatedTask.id);
                if (tasksForMatchingEntries != null && tasksForMatchingEntries.Any())
                {
                    foreach (var task in tasksForMatchingEntries)
                    {
                        task.task.name = updatedTask.name;
                    }
                }

                if (TimeTrackerViewModel.IsStarted)
                {
                    /*checking whether the updated task is tracked in time currently*/
                    if (TimeTrackerViewModel.CurrentTimeEntry.task?.id == updatedTask.id)
                    {
                        TimeTrackerViewModel.CurrentTimeEntry.task.name = updatedTask.name;
                        TimeTrackerViewModel.UpdateDetailsForEntry(TimeTrackerViewModel.CurrentTimeEntry);
                    }
                }

                if (_timeEntryControlViewModels?.Count > 0)
                {
                    foreach (var controlVm in _timeEntryControlViewModels)
                    {
                        controlVm.TaskUpdated(updatedTask);
                    }
                }
            });
        }

        /// <summary>
        /// The running entry's project is refreshed with the no-project grouping label and the
        /// Favorites label, so its grouping stays correct. Each rendered row is then updated.
        /// </summary>
        public void ProjectUpdated(Project updatedProject)
        {
            dispatcherWrapper.InvokeAsync(Application.Current, () =>
            {
                if (TimeTrackerViewModel.IsStarted)
                {
                    if (TimeTrackerViewModel.CurrentTimeEntry.project?.id == updatedProject.id)
                    {
                        TimeTrackerViewModel.CurrentTimeEntry.project?.UpdateProjectProperties(updatedProject, TimeTrackerViewModel.NoProjectGroupingLabelText, LocalizationStrings.Favorites);
                        TimeTrackerViewModel.UpdateDetailsForEntry(TimeTrackerViewModel.CurrentTimeEntry);
                    }
                }

                if (_timeEntryControlViewModels?.Count > 0)
                {
                    foreach (var controlVm in _timeEntryControlViewModels)
                    {
                        controlVm.ProjectUpdated(updatedProject);
                    }
                }
            });
        }

        /// <summary>
        /// Only rows from the latest render are reformatted; the period and day title totals are
        /// not changed here.
        /// </summary>
        public void UpdateEntriesTimeFormat()
        {
            _timeEntryControlViewModels.ForEach(x => x.UpdateTimeFormat());
        }

        /// <summary>
        /// The entry is stored in the error store kept by localDataHandler, which
        /// LoadEntriesWithErrors and TrySyncErrorEntriesAsync later read back.
        /// </summary>
        public void AddEntryToEntriesWithErrorsList(TimeEntry timeEntry)
        {
            localDataHandler.AddErrorEntry(timeEntry);
        }

        // Removes the entry from the error entries list and, when it was there,
        // also from the locally loaded entries. The missing required fields flag
        // of the entry is always cleared.
        public void RemoveEntryFromErrorEntriesList(TimeEntry timeEntry)
        {
            try
            {
                // Both early returns still pass through the finally block, so a flagged entry with
                // a blank id is not looked up but still has its flag cleared.
                if (string.IsNullOrWhiteSpace(timeEntry?.id)) return;
                if (!timeEntry.HasMissingRequiredFields) return;

                // A positive count means the entry was held in the error store. Only then is it
                // also removed from the loaded entries and the store saved.
                int removed = localDataHandler.RemoveErrorEntry(timeEntry.id);

                if (removed > 0)
                {
                    localDataHandler.RemoveEntries([timeEntry.id], save: true);
                }
            }
            catch (Exception ex)
            {
                GarlelioLogger.AddError(ex, $"RemoveEntryFromErrorEntriesList failed for entry {timeEntry?.id}");
            }
            finally
            {
                // Always clear the in-memory flag, even when the entry wasn't in the error list.
                if (timeEntry != null) timeEntry.HasMissingRequiredFields = false;
            }
        }

        /// <summary>
        /// Takes an entry out of normal handling and keeps it as an error entry. Online, the server
        /// copy is deleted first, and when that delete fails nothing is stored. Offline, the entry
        /// goes straight to the error store.
        /// </summary>
        public Task HandleTimeEntryWithMissingRequiredFieldAsync(TimeEntry timeEntry)
        {
            if (timeEntry is null) return Task.CompletedTask;

            return PerformHandlerActionWithoutResultAsync(async () =>
            {
                if (TimeTrackerViewModel.IsOffline == false)
                {
                    if(!await UserHandler.DeleteTimeEntry(timeEntry.id, ActiveWorkspace.id, CreateDefaultApiConfigData(httpErrorHandler)))
                    {
                        return;
                    }
                }

                // Will add the entry to the local DB to be handled by sync
                // The method does so without trying to save it to the server
                localDataHandler.AddErrorEntry(timeEntry);
            });
        }

        /// <summary>
        /// Merges the stored error entries for this user and workspace into the loaded entries. An
        /// entry already loaded with the same id and no missing-field flag wins: the error copy is
        /// not loaded and is dropped from the error store.
        /// </summary>
        public void LoadEntriesWithErrors(string userId, string workspaceId)
        {
            var entriesWithErrors = localDataHandler.GetErrorEntries(userId, workspaceId);

            if (entriesWithErrors == null || entriesWithErrors.Count <= 0) return;

            // Track successfully loaded entries so we can try to remove them from the entriesWithErrors list later
            List<string> loadedEntriesFromEntriesWithErrorsIds = [];
            foreach (var entryWithError in entriesWithErrors)
            {
                if(localDataHandler.DataContainer.Data.timeEntriesList.Any(x => x.id == entryWithError.id && x.HasMissingRequiredFields == false))
                {
                    // The entry is already loaded without errors, so it is not added again
                    // We don't want to overwrite synced entity with non-synced entity
                    loadedEntriesFromEntriesWithErrorsIds.Add(entryWithError.id);
                }
                else
                {
                    // The last argument false is passed to this upsert and not to the upsert in
                    // PersistEntryForOfflineSyncAsync. Error entries loaded this way still carry
                    // their missing-field state.
                    localDataHandler.UpsertTimeEntry(new UpsertEntryConfig(entryWithError, CurrentApprovalPeriod, CurrentUser, entryWithError.GetEntryTimeZone(ActiveWorkspace?.workspaceSettings), false));
                }
            }

            // Try to remove any successfully loaded entries from the entriesWithErrors local repository
            localDataHandler.RemoveErrorEntries(loadedEntriesFromEntriesWithErrorsIds);
        }

        /// <summary>
        /// Returns how many error entries reached the server; it is 0 at once when offline, when
        /// there is no user id or workspace settings, or when the view model is missing. Entries
        /// that still fail validation stay in the error store untouched.
        /// </summary>
        public async Task<int> TrySyncErrorEntriesAsync(string userId, Workspace activeWorkspace, ICustomFieldsHandler customFieldsHandler)
        {
            if (string.IsNullOrWhiteSpace(userId) || activeWorkspace?.workspaceSettings == null || TimeTrackerViewModel is not { IsOffline: false })
            {
                return 0;
            }

            var entriesWithErrors = localDataHandler.GetErrorEntries(userId, activeWorkspace.id);
            if (entriesWithErrors == null || entriesWithErrors.Count <= 0) return 0;

            List<string> syncedEntriesIds = [];
            foreach (var errorEntry in entriesWithErrors)
            {
                if (ValidateTimeEntry(errorEntry, activeWorkspace.workspaceSettings, customFieldsHandler, out _))
                {
                    string originalId = errorEntry.id;
                    // The id is cleared so the entry is sent as a new manual entry. The original
                    // id is kept to remove it from the error store, or to put it back when the
                    // send fails.
                    errorEntry.id = null;
                    errorEntry.EntryAction = EntryAction.MANUAL_ADD;

                    if (!string.IsNullOrWhiteSpace(await SendTimeEntryRequestAsync(new SendEntryConfig(errorEntry, null) { FromShutdownEvent = true })))
                    {
                        errorEntry.HasMissingRequiredFields = false;
                        syncedEntriesIds.Add(originalId);
                    }
                    else
                    {
                        errorEntry.id = originalId;
                    }
                }
            }

            // Only the original ids of entries sent successfully are removed. For example, with
            // three error entries where two pass validation and one send succeeds, one id is
            // removed and 1 is returned.
            localDataHandler.RemoveErrorEntries(syncedEntriesIds);
            return syncedEntriesIds.Count;
        }

        /// <summary>
        /// Rows and period titles from the latest render get the new theme; day title controls are
        /// not updated here.
        /// </summary>
        public void ThemeChanged(string theme)
        {
            _timeEntryControlViewModels.ForEach(x => x.ThemeChanged(theme));
            _periodTitleControls.ForEach(x => x.ThemeChanged(theme));
        }

        /// <summary>
        /// Each timer tick passes the elapsed time as an offset added to the stored totals of the
        /// tracked period and today titles.
        /// </summary>
        private void OnTimerTimeChanged(TimeSpan time, string displayTime)
        {
            UpdateRecentPeriodTime(time);
        }

        /// <summary>
        /// A discarded entry resets the offset to zero, so the titles show only the stored totals
        /// again.
        /// </summary>
        private void OnEntryDiscarded(TimeEntry obj)
        {
            UpdateRecentPeriodTime(TimeSpan.Zero);
        }

        /// <summary>
        /// Records the field name once in the optional list, then sends a PUT for that single
        /// field. The server response task is returned without waiting for it, so the name is
        /// recorded even when the call later fails.
        /// </summary>
        public Task<TimeEntryResponse> UpdateTimeEntryFieldAsync<TRequest>(string entryId, string fieldName, List<string> changedFields, TRequest request)
        {
            if (changedFields != null && !changedFields.Contains(fieldName))
            {
                changedFields.Add(fieldName);
            }

            return UserHandler.PutTimeEntryField(ActiveWorkspace?.id, entryId, fieldName, request, CreateDefaultApiConfigData(httpErrorHandler));
        }

        /// <summary>
        /// Posted to the UI dispatcher. The offset is added to each tracked control's stored span.
        /// For example, a stored period span of 5 hours with a 30-minute timer shows 5 hours 30 in
        /// the current duration format.
        /// </summary>
        private void UpdateRecentPeriodTime(TimeSpan timeOffset)
        {
            dispatcherWrapper.InvokeAsync(Application.Current, () =>
            {
                if (_mostRecentPeriodTitleControl?.PeriodEntry != null)
                {
                    _mostRecentPeriodTitleControl.totalTimeTextBlock.Text = DateTimeUtil.FormatTimeSpan(_mostRecentPeriodTitleControl.PeriodEntry.span.Add(timeOffset), ViewModelBase.DurationFormat, NumberFormat, ":", "", "", "", true);
                }

                if (_todayTitleControl?.DayEntry != null)
                {
                    _todayTitleControl.totalTimeTextBlock.Text = DateTimeUtil.FormatTimeSpan(_todayTitleControl.DayEntry.Span.Add(timeOffset), ViewModelBase.DurationFormat, NumberFormat, ":", "", "", "", true);
                }
            });
        }

        /// <summary>
        /// Builds a bulk update for one entry, listing the changed fields and the entry's current
        /// values. It returns null when either entry is null. Tag ids are null when there are no
        /// tags, and the start is included only when the entry has a time interval.
        /// </summary>
        internal static TimeEntryUpdate CreateTimeEntryUpdate(TimeEntry originalTimeEntry, TimeEntry changedTimeEntry)
        {
            if (changedTimeEntry == null || originalTimeEntry == null) return null;

            var result = new TimeEntryUpdate
            {
                changeFields = TimeEntryHandler.GetChangedFieldsForTimeEntryUpdate(originalTimeEntry, changedTimeEntry),
                description = changedTimeEntry.description,
                projectId = changedTimeEntry.project?.id,
                timeEntryIds = [changedTimeEntry.id],
                billable = changedTimeEntry.billable,
                taskId = changedTimeEntry.task?.id,
                tagIds = changedTimeEntry.tags == null || changedTimeEntry.tags.Count == 0 ? null : [.. changedTimeEntry.tags.Select(x => x.id)],
            };

            if (changedTimeEntry.timeInterval != null)
            {
                result.start = changedTimeEntry.timeInterval.start.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
            }

            return result;
        }

        /// <summary>
        /// Determines which properties in time entry have changed with the new update. This method does not check time intervals.
        /// </summary>
        /// <returns>An array of strings, the changed fields.</returns>
        internal static string[] GetChangedFieldsForTimeEntryUpdate(TimeEntry originalTimeEntry, TimeEntry changedTimeEntry)
        {
            if (changedTimeEntry == null || originalTimeEntry == null) return [];

            List<string> changedFields = [];

            if (originalTimeEntry.description != changedTimeEntry.description)
                changedFields.Add("DESCRIPTION");

            if (originalTimeEntry.task?.id != changedTimeEntry.task?.id)
                changedFields.Add("TASK");

            // this is a workaround as on backend a change of task also changes a project
            if (changedFields.Contains("TASK") || originalTimeEntry.projectId != changedTimeEntry.projectId)
                changedFields.Add("PROJECT");

            if (originalTimeEntry.billable != changedTimeEntry.billable)
                changedFields.Add("BILLABLE");

            // Tags are compared by id only, so renaming a tag does not count as a change.
            if (!CollectionsHelper.AreCollectionsEqual(originalTimeEntry.tags,
                changedTimeEntry.tags,
                (tag1, tag2) => tag1.id == tag2.id))
                changedFields.Add("TAG");

            return changedFields.Count > 0 ? [.. changedFields] : [];
        }

        /// <summary>
        /// Returns a copy of the stored entry for continuing, or null when there is no list or no
        /// entry. The id match ignores case. The copy then gets the user's time zone, the refreshed
        /// project, a billable value the user may set, and only tags that are not archived.
        /// </summary>
        internal static async Task<TimeEntry> GetTimeEntryForContinueByIdAsync(string timeEntryId, TimeEntriesBulk data, User user, Workspace activeWorkspace, IProjectsHandler projectsHandler = null)
        {
            if (data?.timeEntriesList is null)
            {
                return null;
            }

            TimeEntry editedTimeEntry = data.timeEntriesList.FirstOrDefault(t => string.Equals(t.id, timeEntryId, StringComparison.CurrentCultureIgnoreCase));
            if (editedTimeEntry is null)
            {
                return null;
            }

            TimeEntry continueTimeEntry = new TimeEntry(editedTimeEntry);
            if (continueTimeEntry.timeInterval != null)
            {
                // the continued entry uses the time zone from the user's settings
                if (!string.IsNullOrWhiteSpace(user?.settings?.timeZone))
                {
                    continueTimeEntry.timeInterval.timeZone = user.settings.timeZone;
                }
            }

            Project project = continueTimeEntry.project;
            if (projectsHandler != null)
            {
                // With a projects handler the project is reloaded by id and set on the copy when
                // found. Otherwise the copy's own project is used for the permission check below.
                project = await projectsHandler.GetProjectAndAddToGlobalListIfNotExists(continueTimeEntry?.project?.id);
                if (project != null)
                {
                    continueTimeEntry.SetProject(project);
                }
            }

            continueTimeEntry?.SetBillableIfPermissionDenied(user, activeWorkspace);
            // A non-admin user who is not allowed on the project gets the copy without a project.
            // Admins keep it.
            if (!user.isAdmin && project != null && project.IsAllowed == false)
            {
                continueTimeEntry.SetProject(null);
            }

            RemoveArchivedTagsFromEntry(continueTimeEntry);

            return continueTimeEntry;
        }

        /// <summary>
        /// Checks <see cref="TimeEntry"/> fields of original and changed entry to check the entry is modified
        /// </summary>
        /// <param name="originalTimeEntry">Original entry to be checked</param>
        /// <param name="changedTimeEntry">Modified entry to be compared</param>
        /// <param name="modifiedFields">The output that includes fields that names have been modified</param>
        /// <returns>Returns whether the fields are modified or not</returns>
        internal static bool IsTimeEntryModified(TimeEntry originalTimeEntry, TimeEntry changedTimeEntry, out List<string> modifiedFields)
        {
            modifiedFields = TimeEntryHandler.GetChangedFieldsForTimeEntryUpdate(originalTimeEntry, changedTimeEntry).ToList();
            if (originalTimeEntry.timeInterval.start != changedTimeEntry.timeInterval.start)
            {
                modifiedFields.Add("START_TIME");
            }

            if (originalTimeEntry.timeInterval.end != changedTimeEntry.timeInterval.end)
            {
                modifiedFields.Add("END_TIME");
            }

            return modifiedFields.Count > 0;
        }

        /// <summary>
        /// Checks if any tag in the <paramref name="timeEntry"/> has been archived and removes them from the <paramref name="timeEntry"/>
        /// </summary>
        /// <param name="timeEntry"></param>
        internal static void RemoveArchivedTagsFromEntry(TimeEntry timeEntry)
        {
            if (timeEntry?.tags == null || timeEntry.tags.Count <= 0) return;
            //Search for any archived tags and remove them if found
            for (int i = timeEntry.tags.Count - 1; i >= 0; i--)
            {
                if (timeEntry.tags[i].archived)
                {
                    timeEntry.tags.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Returns false while billable is hidden. Otherwise it returns true when the billable
        /// flag, the project or the task differs.
        /// </summary>
        internal static bool ShouldUpdateBillable(TimeEntry previousTimeEntry, TimeEntry newTimeEntry)
        {
            if (BillableVisible == false) return false;
            if (previousTimeEntry.billable != newTimeEntry.billable) return true;
            if (previousTimeEntry.projectId != newTimeEntry.projectId || previousTimeEntry.task?.id != newTimeEntry.task?.id) return true;
            return false;
        }

        // Checks whether any required fields is missing.
        private static bool CheckIfHasMissingRequiredFields(TimeEntry timeEntry, bool projectRequired, bool taskRequired, bool tagRequired)
        {
            if (timeEntry is null)
            {
                return false;
            }

            bool hasMissingRequiredFields = false;

            if (projectRequired && string.IsNullOrEmpty(timeEntry.projectId))
            {
                hasMissingRequiredFields = true;
            }
            else if (taskRequired && timeEntry.task == null)
            {
                hasMissingRequiredFields = true;
            }
            else if (tagRequired && (timeEntry.tags == null || timeEntry.tags.Count <= 0))
            {
                hasMissingRequiredFields = true;
            }

            // entry that is created offline can be without projects/tasks/tags that are required
            // this entry should show error icon
            // this will help a user realise that upon coming back online this entry should be validated again
            if (hasMissingRequiredFields)
            {
                timeEntry.HasMissingRequiredFields = true;
            }

            return hasMissingRequiredFields;
        }
    }
}
