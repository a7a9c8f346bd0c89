/*
 * Exposes the time tracker's commands and the logic behind them: refresh, web redirects, starting
 * and stopping timers and breaks, switching modes, manual entry, feedback, discarding, fetching
 * the active entry and offline sync. The start, break and stop commands share the
 * `_startOrStopTimerClicked` flag, so a second click is ignored while one is still being awaited.
 * Most operations check `IsOffline` to choose between a server call through the user or time entry
 * handlers and a local change through `_localDataHandler`. Offline data is pushed to the server
 * later by `SyncOfflineEntitiesAsync`, which is serialized by `_syncSemaphore`.
 */
using Garlelio.Shared.Enums;
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Logger;
using Garlelio.Shared.Model;
using Garlelio.Shared.Model.Base;
using Garlelio.Shared.Model.Config;
using Garlelio.Shared.Services.Interfaces;
using Garlelio.Shared.Timers;
using RenraNix.Commands;
using RenraNix.DispatcherWrapper;
using RenraNix.Handlers.Interfaces;
using RenraNix.Helpers;
using RenraNix.IdleDetection.Interface;
using RenraNix.Localization;
using RenraNix.ScreenshotRecording;
using RenraNix.View;
using RenraNix.View.Modals;
using RenraNix.View.Modals.Base;
using RenraNix.ViewData;
using RenraNix.ViewModels.Base;
using RenraNix.ViewModels.Interfaces;
using Microsoft.Extensions.Http;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;

namespace RenraNix.ViewModels;

public partial class TimeTrackerViewModel
        : ViewModelBase,
          ITimeTrackerViewModel,
          IAccountSettingsChangedListener
{
    #region Properties

    /// <summary>
    /// The `??=` builds the command on the first get and caches it in its backing field. When
    /// offline mode isn't forced but the app is offline, refresh only probes the connection (2
    /// retries, 800 ms apart) and updates the offline state from the result, without reloading.
    /// Otherwise it reloads all data with `LoadDataConfig(true, true, false)`.
    /// </summary>
    public ICommand RefreshCommand => _refreshCommand ??= new RelayCommand(async _ =>
    {
        if (!_settingsHandler.GeneralSettings.ForceOffline && IsOffline)
        {
            GarlelioLogger.AddDebug("Refresh app clicked. Force offline is off but there is no internet connection. Trying to establish internet connection and refresh the app...");
            bool result = await _networkService.IsConnectedAsync(maxRetries: 2, delayBetweenRetriesMiliseconds: 800);
            await SetIsOfflineAsync(!result);
        }
        else
        {
            GarlelioLogger.AddDebug("Refresh app clicked.");
            await RefreshAllAsync(new LoadDataConfig(true, true, false));
        }
    });

    public ICommand ReportsCommand => _reportsCommand ??= new RelayCommand(async _ =>
    {
        // A null `DomainInfo` passes a null subdomain to the redirect.
        await RedirectionHandler
            .RedirectToGarlelioAsync("/reports/summary", Jwt, Boot, DomainInfo?.SubdomainName);
    });

    public ICommand ScreenshotRedirectCommand => _screenshotRedirectCommand ??= new RelayCommand(async _ =>
    {
        await RedirectionHandler
            .RedirectToGarlelioAsync("/activity/screenshots", Jwt, Boot, DomainInfo?.SubdomainName);
    });

    public ICommand StartBreakCommand => _startBreakCommand ??= new RelayCommand(async _ =>
    {
        // This flag is shared by `StartBreakCommand`, `StartCommand` and `StopCommand`, so any of
        // them clicked while another is still awaiting returns at once.
        if (_startOrStopTimerClicked)
        {
            return;
        }

        try
        {
            _startOrStopTimerClicked = true;
            // Analytics are saved on the thread pool and not awaited, so they don't hold up the
            // timer start, and their result or exceptions are not observed.
            _ = Task.Run(() =>
            {
                _dataAnalyticsHandler.SaveSingleDataAnalytics("Break", "Start The Break", "Break > Start");
            });
            await StartTimerAsync(new(TimerType.BREAK));
        }
        finally
        {
            // The flag is reset in `finally` so that an exception from `StartTimerAsync` doesn't
            // leave the start, break and stop buttons ignoring every click.
            _startOrStopTimerClicked = false;
        }
    });

    public ICommand StartCommand => _startCommand ??= new RelayCommand(async _ =>
    {
        if (_startOrStopTimerClicked)
        {
            return;
        }

        try
        {
            _startOrStopTimerClicked = true;
            _ = Task.Run(() =>
            {
                _dataAnalyticsHandler.SaveSingleDataAnalytics("Time Tracker", "Start The Tracker", "Time Tracker > Start");
            });
            await StartTimerAsync(new(TimerType.REGULAR));
        }
        finally
        {
            _startOrStopTimerClicked = false;
        }
    });

    public ICommand StopCommand => _stopCommand ??= new RelayCommand(async _ =>
    {
        if (_startOrStopTimerClicked)
        {
            return;
        }

        try
        {
            _startOrStopTimerClicked = true;
            // Only the analytics label depends on whether the running entry is a break; the stop
            // itself runs the same way in both cases.
            if (CurrentTimeEntry.IsBreakEntry())
            {
                _ = Task.Run(() =>
                {
                    _dataAnalyticsHandler.SaveSingleDataAnalytics("Break", "Stop The Break", "Break > Stop");
                });
            }
            else
            {
                _ = Task.Run(() =>
                {
                    _dataAnalyticsHandler.SaveSingleDataAnalytics("Time Tracker", "Stop The Tracker", "Time Tracker > Stop");
                });
            }
            await StopTimerAsync(new());
        }
        finally
        {
            _startOrStopTimerClicked = false;
        }
    });

    /// <summary>
    /// Break mode needs no guard here, because `SetTrackingMode` rejects only MANUAL when manual
    /// mode is disabled.
    /// </summary>
    public ICommand SwitchToBreakModeCommand => _switchToBreakModeCommand ??= new RelayCommand(_ =>
    {
        SetTrackingMode(TimeTrackingMode.BREAK);
    });

    public ICommand SwitchToLightDashboardCommand => _switchToLightDashboardCommand ??= new RelayCommand(async _ =>
    {
        await SwitchToLightDashboardAsync();
    });

    /// <summary>
    /// The command parameter is passed to `UndoAsync` unchanged.
    /// </summary>
    public ICommand UndoCommand => _undoCommand ??= new RelayCommand(async param => { await UndoAsync(param); });

    public ICommand UpdateAppCommand => _updateAppCommand ??= new RelayCommand((_) => UpdateApp());

    #endregion Properties

    #region Command Methods

    /// <summary>
    /// The toolkit attribute generates a bindable command from this method, named without the Async
    /// suffix.
    /// </summary>
    [CommunityToolkit.Mvvm.Input.RelayCommand]
    private async Task OpenFeedbackViewAsync()
    {
        TimeTrackerView timeTrackerWindow = GarlelioWindow.TimeTrackerWindow;
        FeedbackModal feedbackModal = new(new(_userHandler, _dispatcherWrapper))
        {
            Owner = timeTrackerWindow
        };

        DialogResult<HttpResponseData> modalResult = await feedbackModal.ShowModalAsync();
        // A cancelled modal returns before the window is restored, and no follow-up modal is
        // shown.
        if (modalResult.Cancelled)
        {
            return;
        }

        await GarlelioWindow.RestoreGarlelioWindowAsync(GarlelioWindowEnum.TIME_TRACKING);

        // A null result counts as a failure and falls through to the error modal.
        if (modalResult.Result?.IsSuccess ?? false)
        {
            FeedbackSubmittedModal feedbackSubmittedModal = new(new())
            {
                Owner = timeTrackerWindow
            };
            await feedbackSubmittedModal.ShowModalAsync();
        }
        else
        {
            // For example, a server message "Limit reached" yields SubmitError + ": Limit
            // reached"; with no message, SubmitError alone is shown.
            string modalResultUIMessage = string.IsNullOrEmpty(modalResult.Result?.ServerMessage?.message) ? LocalizationStrings.SubmitError :
                                          LocalizationStrings.SubmitError + ": " + modalResult.Result?.ServerMessage.message;

            await GarlelioWindow.OpenNewInfoModalSafeAsync(
                timeTrackerWindow,
                new BaseModalData(
                    subtitle: LocalizationStrings.Error,
                    message: modalResultUIMessage,
                    okButtonText: LocalizationStrings.Ok,
                    title: "Garlelio"));
        }
    }

    #endregion Command Methods

    #region Public Methods

    public async Task AddTimeEntryWithEnterAsync()
    {
        // If the duration input doesn't parse, nothing is saved and the form keeps its values.
        if (!DurationTimePickerHandler.ValidateInputAsValidDateTime(TimePickerInput.DURATION))
        {
            return;
        }

        // The interval starts now and ends at the time derived from the duration picker; the time
        // zone stays null if the user or their settings are missing.
        CurrentTimeEntry.timeInterval = new TimeInterval
        {
            start = DateTimeUtil.CurrentUtcTime,
            end = DurationTimePickerHandler.GetDurationTime(),
            timeZone = CurrentUser?.settings?.timeZone
        };
        CurrentTimeEntry.EntryAction = EntryAction.MANUAL_ADD;
        // The default project is applied before the entry is sent or stored, so both the online
        // and offline paths receive it.
        await ProjectsHandler.SetDefaultProjectToTimeEntryAsync(CurrentTimeEntry);

        if (!IsOffline)
        {
            await (TimeEntryHandler?.SendTimeEntryRequestAsync(
                new(CurrentTimeEntry, _httpErrorHandler, WithForceTimer)));
        }
        else
        {
            // Offline, the entry is marked for insert on a later sync, and the user id, workspace
            // id and duration are filled in locally. It is then upserted into the local store
            // together with the approval period, the user and the entry's time zone.
            CurrentTimeEntry.SetSaveOperation(SaveOperation.INSERT);
            CurrentTimeEntry.userId = CurrentUser.id;
            CurrentTimeEntry.workspaceId = ActiveWorkspace?.id;
            CurrentTimeEntry.UpdateDuration();
            _localDataHandler.UpsertTimeEntry(new(CurrentTimeEntry, CurrentApprovalPeriod, CurrentUser, CurrentTimeEntry.GetEntryTimeZone(ActiveWorkspace?.workspaceSettings), true));
        }

        // The list is refreshed before the form is reset, so the new entry shows and the inputs
        // are cleared for the next one.
        await RefreshTimeEntriesListAsync();
        ResetTimeEntryValues();
    }

    public async Task OnDetailsClickedAsync()
    {
        if (!DetailsIsClickable)
        {
            return;
        }
        // A running entry opens the details window for that entry. In manual mode it opens one for
        // a new entry with the typed description and duration. In other modes with no running
        // entry, nothing happens.
        if (IsStarted)
        {
            await (_detailsWindowHandler.HandleDetailsWindowForExistingEntryAsync(CurrentTimeEntry));
        }
        else if (TimeTrackingMode == TimeTrackingMode.MANUAL)
        {
            await (_detailsWindowHandler.HandleDetailsWindowForNewEntryAsync(TimeEntryDescription, ManualModeDurationTime));
        }
    }

    public async Task OnDurationKeyUpAsync(Key key)
    {
        // Only Enter with a non-zero, valid duration goes on. A valid entry is saved directly;
        // otherwise the details window opens with what was typed.
        if (key != Key.Enter || DateTimeUtil.IsZeroOrInvalidTime(ManualModeDurationTime))
        {
            return;
        }
        if (ValidateTimeEntry(CurrentTimeEntry))
        {
            await AddTimeEntryWithEnterAsync();
        }
        else
        {
            await (_detailsWindowHandler.HandleDetailsWindowForNewEntryAsync(TimeEntryDescription, ManualModeDurationTime));
        }
    }

    public void ResetTimeEntryValues()
    {
        // Cached descriptions are cleared before the current mode's cached description is read
        // back into `TimeEntryDescription`.
        _descriptionHandler.ResetCachedDescriptions();
        CurrentTimeEntry = new();
        // The running clock display always uses the FULL format, while the manual duration field
        // uses the user's `DurationFormat`.
        DisplayTime = DateTimeUtil.FormatTimeSpan(TimeSpan.Zero, DurationFormat.FULL, NumberFormat, ":", "", "", "", true);
        ManualModeDurationTime = DateTimeUtil.FormatTimeSpan(TimeSpan.Zero, DurationFormat, NumberFormat, ":", "", "", "", true);
        TimeEntryDescription = _descriptionHandler.GetCachedDescription(TimeTrackingMode);
    }

    public void SetTrackingMode(TimeTrackingMode timeTrackingMode, bool syncWithServer = false, bool setCachedDescription = true)
    {
        // A request for MANUAL while manual mode is disabled is ignored, and the mode, description
        // and notifications stay as they were.
        if (timeTrackingMode == TimeTrackingMode.MANUAL && !ManualEnabled)
        {
            return;
        }

        _trackingMode = timeTrackingMode;
        if (setCachedDescription)
        {
            TimeEntryDescription = _descriptionHandler.GetCachedDescription(_trackingMode);
        }

        // The mode is stored in the field, and each property derived from it is then notified by
        // hand so that bindings re-read them.
        OnPropertyChanged(nameof(TimeTrackingMode));
        OnPropertyChanged(nameof(DescriptionWatermark));
        OnPropertyChanged(nameof(IsManualModeOn));
        OnPropertyChanged(nameof(IsTimerModeOn));
        OnPropertyChanged(nameof(IsBreakModeOn));
        OnPropertyChanged(nameof(IsTimerStopwatchModeOn));
        OnPropertyChanged(nameof(UseManualText));
        OnPropertyChanged(nameof(ContinueTrayText));
        OnPropertyChanged(nameof(NewEntrtyTrayCommand));
        OnPropertyChanged(nameof(IsManualModeTrayEnabled));
        OnPropertyChanged(nameof(DetailsIsClickable));
        if (CurrentUser?.settings != null)
        {
            // The user's manual-mode preference is updated locally whenever settings exist. The
            // server is updated only when online and `syncWithServer` is set, in a fire-and-forget
            // task whose result is discarded.
            CurrentUser.settings.timeTrackingManual = _trackingMode == TimeTrackingMode.MANUAL;
        }
        if (!IsOffline && syncWithServer && CurrentUser != null)
        {
            _ = Task.Run(async () =>
            {
                return await(_userHandler.PutTrackingSettings(CurrentUser.id, timeTrackingMode == TimeTrackingMode.MANUAL,
                    CreateDefaultApiConfigData(_httpErrorHandler)));
            });
        }

        UpdateTypeDetails(timeTrackingMode);
    }

    public bool ValidateTimeEntry(TimeEntry timeEntry)
    {
        return TimeEntryHandler.ValidateTimeEntry(timeEntry, ActiveWorkspace?.workspaceSettings, CustomFieldsHandler, out _);
    }

    #endregion Public Methods

    #region Private Methods

    private bool CanPerformSocketMessageAction()
    {
        // Socket-driven actions are allowed only while no busy state, refresh, wake-up or startup
        // is in progress.
        return !IsBusy && !_refreshInProgress && !PcWakeUpInProgress && !AppStartingUp;
    }

    private void CheckIfBreakFeatureIsEnabled()
    {
        // The static notification comes first so that `IsBreakModeEnabled` is re-read before it is
        // tested.
        NotifyStaticPropertyChanged(nameof(IsBreakModeEnabled));
        // The mode is left alone if breaks are enabled, a timer is running or the current entry is
        // a break.
        if (IsBreakModeEnabled || IsStarted || CurrentTimeEntry.IsBreakEntry())
        {
            return;
        }

        // Otherwise it falls back to MANUAL only if the user prefers manual and there are local
        // entries. For example, a manual preference with an empty entries list gives TIMER. The
        // current description is kept.
        SetTrackingMode(CurrentUser.settings.timeTrackingManual && _localDataHandler.DataContainer.Data.timeEntriesList.Any() ? TimeTrackingMode.MANUAL : TimeTrackingMode.TIMER, setCachedDescription: false);
    }

    private async Task CheckIfRunningEntryIsDiscarded()
    {
        bool isTimerRunning = false;
        // Running state comes from the server when online and from the local store when offline.
        if (!IsOffline)
        {
            isTimerRunning = await _userHandler.IsTimerRunningOnServer(ActiveWorkspace?.id, CurrentUser.id, CreateDefaultApiConfigData(_httpErrorHandler));
        }
        else
        {
            isTimerRunning = _localDataHandler.HasRunningEntry();
        }

        // If this view thinks a timer runs but the source has none, the entry was discarded
        // elsewhere, so local state is cleared and the mode returns to TIMER.
        if (IsStarted && !isTimerRunning)
        {
            ClearCurrentTimeEntryAndStopTimer();
            SetTrackingMode(TimeTrackingMode.TIMER);
        }
    }

    /// <summary>
    /// Clears currently started TimeEntry and stops stopwatch
    /// </summary>
    public void ClearCurrentTimeEntryAndStopTimer()
    {
        // `IsStarted` is cleared first so `Clock_Tick` stops updating. The pomodoro break entry
        // tied to the old entry's id is removed before `ResetTimeEntryValues` replaces
        // `CurrentTimeEntry` with a new empty entry, and the details are then updated for that
        // empty entry.
        IsStarted = false;
        _pomodoroBreakEntriesHandler.RemovePomodoroBreakEntry(CurrentTimeEntry?.id);
        _clock.Stop();
        ResetTimeEntryValues();
        UpdateDetailsForEntry(CurrentTimeEntry);
    }

    private void Clock_Tick(object state)
    {
        try
        {
            // Ticks are ignored while stopped, without a clock, or while idle handling is in
            // progress, so the display freezes during idle handling.
            if (!IsStarted || _clock == null || (IdleDetector?.HandlingIdleIsInProgress).GetValueOrDefault())
            {
                return;
            }

            // Elapsed time is now minus the entry start. For example, a start at 10:00:00 with now
            // at 10:01:05 gives 65 seconds, which is formatted and sent to `TimerTimeChanged`
            // listeners.
            ClockTickSpan = DateTimeUtil.CurrentUtcTime - CurrentTimeEntry.timeInterval.start;
            DisplayTime = DateTimeUtil.FormatTimeSpan(ClockTickSpan, DurationFormat.FULL, NumberFormat, ":", "", "", "", true);

            TimerTimeChanged?.Invoke(ClockTickSpan, DisplayTime);
        }
        catch (Exception e)
        {
            // Exceptions are logged rather than rethrown, so a failing tick doesn't escape the
            // timer callback.
            GarlelioLogger.AddError(e);
        }
    }

    private void CloseBanner(object bannerToBeClosed)
    {
        // Only the "Screenshot" banner is handled. The workspace id is added once and settings are
        // saved only when it was new, so repeated closes don't duplicate it.
        if (bannerToBeClosed.ToString() == "Screenshot")
        {
            if (!_settingsHandler.GeneralSettings.DiscardedScreenshotBanner.Contains(ActiveWorkspace?.id))
            {
                _settingsHandler.GeneralSettings.DiscardedScreenshotBanner.Add(ActiveWorkspace?.id);
                _settingsHandler.UpdateGeneralSettings();
            }
        }
    }

    private async Task DescriptionComboBoxEnterAsync()
    {
        // Enter in manual mode follows the same save-or-open-details path as Enter in the duration
        // field.
        if (TimeTrackingMode == TimeTrackingMode.MANUAL)
        {
            if (ValidateTimeEntry(CurrentTimeEntry))
            {
                await AddTimeEntryWithEnterAsync();
            }
            else
            {
                await (_detailsWindowHandler.HandleDetailsWindowForNewEntryAsync(TimeEntryDescription, ManualModeDurationTime));
            }
        }
        else
        {
            // In timer or break mode, Enter starts a timer of the type matching the mode, or
            // updates the details of the entry that is already running.
            if (!IsStarted)
            {
                await StartTimerAsync(new(TimeTrackingMode.GetTimerType()));
            }
            else
            {
                UpdateDetailsForEntry(CurrentTimeEntry);
            }
        }
    }

    private async Task DiscardStartedTimeEntryAsync()
    {
        // Discarding needs a running clock; otherwise it logs a warning and returns without
        // touching the entry.
        if (!_clock.IsRunning)
        {
            GarlelioLogger.AddWarning("Trying to discard current time entry, but timer is stopped.");
            return;
        }

        // Offline, the entry is removed only from the local store.
        if (IsOffline)
        {
            _localDataHandler.RemoveEntries(new() { CurrentTimeEntry.id }, true);
        }
        else
        {
            // Online, the entry is removed locally and then a DISCARD action is sent. Errors are
            // logged, and the load-more state and clock stop still follow.
            if (!string.IsNullOrEmpty(CurrentTimeEntry?.id))
            {
                try
                {
                    _localDataHandler.RemoveEntries(new() { CurrentTimeEntry.id }, true);
                    _ = await (_userHandler.EntryActionAsync(new()
                    {
                        userId = CurrentUser.id,
                        EntryAction = EntryAction.DISCARD
                    }, ActiveWorkspace?.id, ActiveWorkspace?.workspaceSettings?.timeViewMode, CreateDefaultApiConfigData(_httpErrorHandler)));
                }
                catch (Exception e)
                {
                    GarlelioLogger.AddError(e);
                }
            }
        }

        SetLoadMoreVisible();
        _clock.Stop();
    }

    public async Task FetchActiveEntryFromServerAndStartItAsync(bool checkIfStarted = true)
    {
        // Skipped when offline, or when a timer already runs unless `checkIfStarted` is false.
        if (IsOffline || (checkIfStarted && IsStarted))
        {
            return;
        }

        TimeEntry activeEntry = await _userHandler.GetActiveEntry(ActiveWorkspace?.id, CurrentUser.id, CreateDefaultApiConfigData(_httpErrorHandler));
        if (activeEntry != null)
        {
            // The entry's project is loaded into the global list before the entry becomes current.
            await ProjectsHandler.GetProjectAndAddToGlobalListIfNotExists(activeEntry.project?.id);
            CurrentTimeEntry = activeEntry;
            // The clock starts before `IsStarted` is set, and `Clock_Tick` ignores any tick until
            // the flag is true.
            _clock.Start();
            IsStarted = true;

            UpdateDetailsForEntry(CurrentTimeEntry);
        }
    }

    private async Task SyncOfflineEntitiesAsync()
    {
        try
        {
            // The semaphore keeps two syncs from running at once, and `finally` releases it even
            // when a step throws.
            await _syncSemaphore.WaitAsync();
            // The local container is written out and then reloaded, so the sync works from the
            // stored state.
            _localDataHandler.UpdateDataContainer();
            _localDataHandler.LoadDataContainer();

            // Clients, projects with tasks and tags are synced before time entries.
            await ClientsHandler.SyncClientsAsync(_localDataHandler.DataContainer.Projects);
            await ProjectsHandler.SyncProjectsAndTasksAsync(_localDataHandler.DataContainer.Data.timeEntriesList);
            await TagsHandler.SyncTagsAsync(_localDataHandler.DataContainer.Data.timeEntriesList);
            await TimeEntryHandler.SyncTimeEntriesAsync(_screenshots);
            // The screenshot sync is not awaited, so it can still be running after the semaphore
            // is released.
            _ = Task.Run(() => _screenshots?.SyncAllScreenshotsFromDbWithServerAsync());
        }
        catch (Exception ex)
        {
            GarlelioLogger.AddError(ex);
        }
        finally
        {
            _syncSemaphore.ReleaseSafe();
        }
    }

    #endregion Private Methods
}
