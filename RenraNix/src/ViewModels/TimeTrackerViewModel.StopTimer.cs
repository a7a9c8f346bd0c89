/*
 * Stops the running time entry and carries the outcome to the caller's callback, and also holds
 * token loading, undo, network-status handling and the lazily built commands of the time tracker.
 * StopTimerAsync wraps StopTimerInternally, which checks preconditions, idle time and required
 * fields, then closes, sends or queues, and stores the entry locally. StopTimerAsync routes any
 * failure to idle handling, the details window or a logged warning. The two network handlers share
 * _networkChangeSemaphore, so a status-change check and a recovery check never update offline
 * state at the same time. UpdateDataManager regroups the local entries under
 * _updateDataManagerLock and is called after stops and offline undos.
 */
using Garlelio.Shared.Enums;
using Garlelio.Shared.EventArguments;
using Garlelio.Shared.Exceptions;
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Logger;
using Garlelio.Shared.Model;
using Garlelio.Shared.Model.Config;
using Garlelio.Shared.Model.Token;
using RenraNix.Commands;
using RenraNix.Controls.Snackbar;
using RenraNix.DispatcherWrapper;
using RenraNix.Handlers;
using RenraNix.Helpers;
using RenraNix.Localization;
using RenraNix.View;
using RenraNix.ViewModels.Base;
using RenraNix.ViewModels.Interfaces;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace RenraNix.ViewModels
{
  public partial class TimeTrackerViewModel : ViewModelBase, ITimeTrackerViewModel, IViewModelBase, IDisposable, IAccountSettingsChangedListener
  {
    /// <summary>
    /// The in-progress flag is raised before the first await and cleared in the finally block. A
    /// second stop that arrives meanwhile is dropped with a warning unless its config sets
    /// IgnoreStoppingAlreadyInProgress. The callback gets the result in most paths, but when the
    /// result only reports IdleModalAlreadyOpened or DetailsAlreadyOpenedForEntry, no branch below
    /// matches and the callback is not invoked.
    /// </summary>
    public async Task StopTimerAsync(StopTimerConfig config)
    {
      if (_stoppingTimerInProgress && !config.IgnoreStoppingAlreadyInProgress)
      {
        GarlelioLogger.AddWarning("Trying to stop the timer, but stopping timer is already in progress");
        return;
      }

      _stoppingTimerInProgress = true;

      StopTimerResult stopResult = await StopTimerInternally(config);

      try
      {
        // A forced stop skips the idle and required-field checks inside StopTimerInternally.
        // Whatever it returns, success or exception, goes straight to the callback with no
        // follow-up handling.
        if (config.ForceStop)
        {
          config.OnTimerStopped?.Invoke(stopResult);
          return;
        }

        if (stopResult.IsSuccess)
        {
          config.OnTimerStopped?.Invoke(stopResult);
          if (config.TimeEntryToContinue != null)
          {
            // The other entry is continued only after the stop has succeeded, so two timers never
            // run at once.
            await ContinueTimeEntryAsync(config.TimeEntryToContinue.id, true);
          }
          return;
        }

        //stopping timer failed
        if (stopResult.Exception != null ||
            stopResult.AppIsDisabled ||
            stopResult.TimerAlreadyStopped)
        {
          // These outcomes cannot be fixed by further user input, so they are only logged and
          // passed on. stopResult's string form lists the reasons, and both AppIsDisabled and
          // TimerAlreadyStopped can be set together.
          GarlelioLogger.AddWarning($"Stop timer cannot be proceeded. Is called from socket:{config.FromSocket}; Stop failed reason(s):{stopResult}");
          config.OnTimerStopped?.Invoke(stopResult);
        }
        else if (stopResult is { IdleTimeExists: true })
        {
          // The idle detector takes over the stop decision along with the entry to continue. The
          // callback is then told SuccessResult, not the original idle result.
          await IdleDetector.HandleIdleAsync(CurrentTimeEntry, stopResult, config.FromSocket, config.TimeEntryToContinue, config.DisabledIdleOptions);
          config.OnTimerStopped?.Invoke(StopTimerResult.SuccessResult);
        }
        else if (stopResult is { HasMissingRequiredFields: true }) //stopping timer failed because of missing required fields
        {
          // Opens the details window with save validation so the user can fill the missing fields.
          // On a successful close the same config is run through StopTimerInternally again. In
          // this path the callback fires only after a successful close.
          await _detailsWindowHandler.HandleDetailsWindowForExistingEntryAsync(
              CurrentTimeEntry,
              saveButtonValidationEnabled: true,
              onDetailsClosed: async result =>
              {
                if (result.IsSuccess)
                {
                  stopResult = await StopTimerInternally(config);
                  if (!stopResult.IsSuccess)
                  {
                    GarlelioLogger.AddWarning($"After filling RF timer still cannot be stopped. Stop failed reason(s): {stopResult}");
                  }
                  config.OnTimerStopped?.Invoke(stopResult);
                  if (stopResult.IsSuccess && config.TimeEntryToContinue != null)
                  {
                    await ContinueTimeEntryAsync(config.TimeEntryToContinue.id, true);
                  }
                }
              });
        }
      }
      catch (Exception e)
      {
        // Exceptions thrown by the branches above, such as the idle or details handlers, reach the
        // caller as a result carrying the exception instead of being rethrown.
        config.OnTimerStopped?.Invoke(new StopTimerResult { Exception = e });
      }
      finally
      {
        _stoppingTimerInProgress = false;
      }
    }

    /// <summary>
    /// Rebuilds TimeEntries from local data under a lock so that concurrent callers do not
    /// interleave. Aggregate time view workspaces group entries by TimeZoneUtil.TimeZone; all
    /// others use the machine's local zone.
    /// </summary>
    /// <summary>
    /// Every change the view model makes to the container is followed by its own UpdateDataManager
    /// or RefreshTimeEntriesListAsync (and a stop during shutdown renders nothing on purpose), so
    /// the list is not regrouped again here.
    /// </summary>
    private void EntryFromContainerModified(string[] entryIds, ResourceStatus resourceStatus)
    {
    }

    public void UpdateDataManager(bool renderEntries = true)
    {
      using (_updateDataManagerLock.EnterScope())
      {
        // Aggregate time view workspaces use TimeZoneUtil.TimeZone and every other case uses the
        // machine zone. That includes no active workspace, because the null-conditional comparison
        // with true is false.
        TimeZoneInfo timeZone = ViewModelBase.ActiveWorkspace?.IsAggregateTimeView() == true ? TimeZoneUtil.TimeZone : TimeZoneInfo.Local;
        TimeEntries = _dataManager.GetPeriodEntries(_localDataHandler.DataContainer.Data, ViewModelBase.ActiveWorkspace?.workspaceSettings, ViewModelBase.CurrentUser.settings.groupSimilarEntriesDisabled, timeZone);
        if (renderEntries)
        {
          // Passing renderEntries false recomputes TimeEntries without redrawing, for callers that
          // render later themselves.
          RenderEntries();
        }
      }
    }

    private void CheckIfManualModeIsDisabled()
    {
      // When manual entry is not allowed, the mode is forced back to TIMER before the button is
      // disabled, so the UI is never left in a mode it cannot use.
      if (!ViewModelBase.ManualEnabled)
      {
        SetTrackingMode(TimeTrackingMode.TIMER);
      }
      IsManualButtonEnabled = ViewModelBase.ManualEnabled;
    }

    private async Task LoadTokensAsync()
    {
      // A stored token is validated. Otherwise credentials come from the first launch argument,
      // whose parsed parts are used as access token at index 0 and refresh token at index 1.
      if (_tokenHandler.TokenExists())
      {
        await ValidateExistingTokensAsync().ConfigureAwait(false);
      }
      else
      {
        string[] tokens = _tokenHandler.ParseTokens(Args?.FirstOrDefault());
        ViewModelBase.Jwt = new AuthToken { userId = _tokenHandler.ReadUserId(tokens[0]), token = tokens[0], refreshToken = tokens[1] };
        if (Args?.Length > 0)
        {
          // The exchange runs only when launch arguments exist, trading the parsed refresh token
          // for a fresh AuthToken. ConfigureAwait(false) means the lines after it may run off the
          // UI thread.
          ViewModelBase.Jwt = await _tokenHandler.ExchangeAuthTokenAsync(ViewModelBase.Jwt,
              new ExchangeTokenRequest() { refreshToken = ViewModelBase.Jwt?.refreshToken, userId = ViewModelBase.Jwt.userId },
              ViewModelBase.DomainInfo?.SubdomainName, ViewModelBase.Boot, IsOffline)
            .ConfigureAwait(false);
        }

        // The workspace id is settled before the token is saved, so the stored token matches the
        // chosen workspace.
        _domainInfoHandler.EnsureActiveWorkspaceId(ViewModelBase.DomainInfo, ViewModelBase.Jwt, _tokenHandler);
        _tokenHandler.SaveToken(ViewModelBase.Jwt);
      }
    }
    /// <summary>
    /// Builds a StopTimerResult whose flags describe why the stop could not happen. It only mutates
    /// and persists CurrentTimeEntry once every flag check has passed. Exceptions after the early
    /// checks are caught and returned in the result, so StopTimerAsync treats them as a failure
    /// rather than seeing them thrown.
    /// </summary>
    private async Task<StopTimerResult> StopTimerInternally(StopTimerConfig config)
    {
      StopTimerResult timerResult = new StopTimerResult();

      if (!IsStarted)
      {
        timerResult.TimerAlreadyStopped = true;
      }

      if (!IsApplicationEnabled)
      {
        timerResult.AppIsDisabled = true;
      }

      // Both flags are set before this check, so a stopped timer in a disabled app reports both
      // reasons at once.
      if (!timerResult.IsSuccess)
      {
        return timerResult;
      }

      try
      {
        // Check IDLE
        if (!config.ForceStop && IdleDetector.CanCheckIdle(CurrentTimeEntry))
        {
          // An idle window that is already showing is flagged separately, so StopTimerAsync does
          // not open a second idle dialog.
          if (GarlelioWindow.IdleDetectionWindow != null)
          {
            timerResult.IdleModalAlreadyOpened = true;
          }
          else
          {
            timerResult.IdleTimeExists = true;
          }
        }

        // Check missing required fields
        bool validationSucceeded = ValidateTimeEntry(CurrentTimeEntry);
        if (!validationSucceeded)
        {
          // The entry is marked even on a forced stop. The flag is then read at the send step,
          // where it diverts the entry to the missing-required-field handler instead of sending
          // it.
          CurrentTimeEntry.HasMissingRequiredFields = true;
        }
        if (!config.ForceStop && !validationSucceeded)
        {
          // When the details window is already open for this entry, that is reported instead, so
          // another details window is not opened.
          if (DetailsWindowHandler.IsDetailsOpenedForTimeEntry(CurrentTimeEntry?.id))
          {
            timerResult.DetailsAlreadyOpenedForEntry = true;
          }
          else
          {
            timerResult.HasMissingRequiredFields = true;
          }
        }

        if (!timerResult.IsSuccess)
        {
          return timerResult;
        }

        CurrentTimeEntry.EntryAction = EntryAction.STOP;
        // With a CustomDuration the end is start plus duration, for example start 09:00 and 1h30
        // gives 10:30. Otherwise the end is the current UTC time.
        CurrentTimeEntry.timeInterval.end = config.CustomDuration.HasValue ? CurrentTimeEntry.timeInterval.start.Add(config.CustomDuration.Value) : DateTimeUtil.CurrentUtcTime;

        // Read here and used after ResetTimeEntryValues at the end to decide whether to go back to
        // break mode.
        bool isBreakEntry = CurrentTimeEntry.IsBreakEntry();
        // Stops that arrive from the socket are not sent back to the server. The entry is still
        // saved locally and the UI is still updated below.
        if (!config.FromSocket)
        {
          if (CurrentTimeEntry.HasMissingRequiredFields)
          {
            await TimeEntryHandler.HandleTimeEntryWithMissingRequiredFieldAsync(CurrentTimeEntry);
          }
          else if (!IsOffline)
          {
            SendEntryConfig sendEntryConfig = new SendEntryConfig(CurrentTimeEntry, _httpErrorHandler,
                ViewModelBase.WithForceTimer)
            { FromShutdownEvent = config.FromShutdownEvent };
            await TimeEntryHandler.SendTimeEntryOrQueueOfflineAsync(sendEntryConfig);
          }
          else
          {
            // Offline, the entry is only tagged for later sync: INSERT if it was never saved on
            // the server, UPDATE otherwise.
            CurrentTimeEntry.SaveOperation = CurrentTimeEntry.IsNew() ? SaveOperation.INSERT : SaveOperation.UPDATE;
          }
        }

        if (!string.IsNullOrEmpty(CurrentTimeEntry.projectId))
        {
          _settingsHandler.LocalWorkspaceSettings.LastUsedProject = CurrentTimeEntry.projectId;
          _settingsHandler.UpdateLocalWorkspaceSettings();
        }

        // Pomodoro break entries are not recorded as the last used entry, so that value keeps
        // pointing at the last real work entry.
        if (!_pomodoroBreakEntriesHandler.IsPomodoroBreakEntry(CurrentTimeEntry.id))
        {
          _settingsHandler.LocalWorkspaceSettings.LastUsedEntry = CurrentTimeEntry.id;
          _settingsHandler.UpdateLocalWorkspaceSettings();
        }

        if (config.AlsoStopPomodoroTimers)
        {
          PomodoroFeature?.HandlePomodoroTimersOnStartedChanged(false, CurrentTimeEntry);
        }

        // The clock is stopped and IsStarted cleared before the local upsert, so the stored entry
        // and the timer state agree.
        _clock.Stop();
        IsStarted = false;

        _localDataHandler.UpsertTimeEntry(new UpsertEntryConfig
          (
           CurrentTimeEntry,
           ViewModelBase.CurrentApprovalPeriod,
           ViewModelBase.CurrentUser,
           CurrentTimeEntry.GetEntryTimeZone(ViewModelBase.ActiveWorkspace?.workspaceSettings),
           true));

        if (config.RenderEntres)
        {
          UpdateDataManager();
        }

        // During shutdown the window closing, value reset and mode switch are skipped, because no
        // UI will follow.
        if (!config.FromShutdownEvent)
        {
          await GarlelioWindow.CloseRenraNixSafeAsync(GarlelioWindowEnum.TIME_TRACKING, GarlelioWindowEnum.TIME_TRACKING);

          ResetTimeEntryValues();
          UpdateDetailsForEntry(CurrentTimeEntry);
          // The user goes back to break mode only when the stopped entry was a break and break
          // mode is still enabled. Otherwise the user's manual or timer preference applies.
          if (isBreakEntry && ViewModelBase.IsBreakModeEnabled)
          {
            SetTrackingMode(TimeTrackingMode.BREAK);
          }
          else
          {
            SetTrackingMode(ViewModelBase.CurrentUser.settings.timeTrackingManual ? TimeTrackingMode.MANUAL : TimeTrackingMode.TIMER);
          }
        }

        return timerResult;
      }
      catch (Exception e)
      {
        // Any step that already ran, such as sending the entry or stopping the clock, is not
        // undone. The exception is only recorded and logged.
        timerResult.Exception = e;
        GarlelioLogger.AddError(e, $"StopTimerInternally timer got an exception (fromSocket:{config.FromSocket}, forceStop:{config.ForceStop}, renderEntries:{config.RenderEntres}). StopTimerResult: {timerResult}");
        return timerResult;
      }
    }

    private async Task UndoAsync(object param)
    {
      if (param is not UndoEventArgs undoEventArgs) return;
      try
      {
        // The server restore is used only when online and the first entry has no missing required
        // fields. In every other case the undo is done locally.
        if (!IsOffline && !(undoEventArgs?.Entries?.FirstOrDefault()?.HasMissingRequiredFields ?? false))
        {
          await _userHandler.RestoreTimeEntries(new TimeEntryList(undoEventArgs.Entries), ViewModelBase.ActiveWorkspace?.id,
                            ViewModelBase.CreateDefaultApiConfigData(
                               _httpErrorHandler
                              ));
          // An undone delete is reloaded from the server. Any other undo refetches the active
          // entry and starts it.
          if (undoEventArgs.EntryAction == EntryAction.DELETE)
          {
            await RefreshTimeEntriesListAsync(true);
          }
          else
          {
            await FetchActiveEntryFromServerAndStartItAsync(true);
          }
        }
        else
        {
          // offline undo
          if (undoEventArgs.EntryAction == EntryAction.DELETE)
          {
            foreach (var entry in undoEventArgs.Entries)
            {
              if (!entry.IsNew())
              {
                // Entries with a server id get UPDATE if they were edited offline before deletion,
                // otherwise NONE, so they are not synced again unchanged. New entries keep their
                // existing SaveOperation.
                entry.SaveOperation = TimeEntryHandler.DeletedTimeEntriesThatAreUpdatedInOfflineIds?.Contains(entry.id) == true
                  ? SaveOperation.UPDATE
                  : SaveOperation.NONE;
              }
              _localDataHandler.UpsertTimeEntry(new UpsertEntryConfig
             (
              entry,
              ViewModelBase.CurrentApprovalPeriod,
              ViewModelBase.CurrentUser,
              entry.GetEntryTimeZone(ViewModelBase.ActiveWorkspace?.workspaceSettings),
              true));
              if (entry.HasMissingRequiredFields)
              {
                // Restored entries that still lack required fields are also put back on the local
                // error list.
                _localDataHandler.AddErrorEntry(entry);
              }
            }
            // The offline edit set is cleared once every restored entry has been handled, so it
            // cannot affect a later undo.
            TimeEntryHandler?.DeletedTimeEntriesThatAreUpdatedInOfflineIds?.Clear();

            UpdateDataManager();
          }
          else
          {
            // A non-delete offline undo restarts the timer from the first entry at its original
            // start time, with the timer type taken from break mode and the pomodoro break list.
            await StartTimerAsync(new StartTimerConfig(undoEventArgs.Entries[0].GetTimerType(ViewModelBase.IsBreakModeEnabled, _pomodoroBreakEntriesHandler), false,
              undoEventArgs.Entries[0],
              undoEventArgs.Entries[0].timeInterval.start));
          }
        }

        // More than one restored entry shows the plural message. The snackbar cannot be dismissed
        // and closes after 2.75 seconds.
        string text = undoEventArgs?.Entries?.Count > 1 ? LocalizationStrings.EntriesRestored : LocalizationStrings.EntryRestored;
        GarlelioWindow.TimeTrackerWindow.snackbar.ShowSnackbar(
         new SnackbarData(text, null, null, null, TimeSpan.FromSeconds(2.75), canDismiss: false));
      }
      catch (Exception e)
      {
        // HttpWrapperException is not logged here. Any other failure is logged, and no snackbar is
        // shown after a failure.
        if (e is not HttpWrapperException)
          GarlelioLogger.AddError(e);
      }
    }
    private void NetworkInformation_NetworkStatusChanged(object sender)
    {
      // Network events are ignored while the machine sleeps or the wake-up routine runs.
      if (ViewModelBase.IsMachineInSleep || PcWakeUpInProgress)
      {
        GarlelioLogger.AddDebug($"NetworkStatusChanged cannot be proceeded. " +
                          $"Wake up routine in progress: {PcWakeUpInProgress};" +
                          $"PC in sleep: {ViewModelBase.IsMachineInSleep};" +
                          $"");
        return;
      }

      // The quick local check notifies listeners at once. The debounced check below then confirms
      // the state before offline mode is changed.
      if (_networkService.IsInternetAccessAvailableLocally())
      {
        _networkService.NotifyConnectionRestored();
      }
      else
      {
        _networkService.NotifyConnectionLost();
      }

      _networkChangeDebouncer.Run(() => _dispatcherWrapper.InvokeAsync(Application.Current, async () =>
      {
        await _networkChangeSemaphore.WaitAsync();
        try
        {
          // Up to two retries 800 ms apart. The result, together with the ForceOffline preference,
          // decides offline mode, so forced offline stays offline even when connected.
          bool connected = await _networkService.IsConnectedAsync(maxRetries: 2, delayBetweenRetriesMiliseconds: 800);

          if (connected) { _networkService.NotifyConnectionRestored(); }
          else { _networkService.NotifyConnectionLost(); }

          GarlelioLogger.AddInfo($"NetworkStatusChanged. " +
                      $"Connected to the internet:{connected}; Is offline set in preferences: {_settingsHandler.GeneralSettings.ForceOffline}");
          await SetIsOfflineAsync(_settingsHandler.GeneralSettings.ForceOffline || !connected, setStrategy: OfflineSetStrategy.REFRESH_ALL_ONLY_IF_COME_BACK_ONLINE);
          // Load-more visibility depends on loaded data, so it is skipped before the data
          // container has data.
          if (_localDataHandler?.DataContainer?.Data != null)
          {
            SetLoadMoreVisible();
          }
        }
        catch (Exception e)
        { GarlelioLogger.AddError(e); }
        finally
        {
          _networkChangeSemaphore.ReleaseSafe();
        }
      }, DispatcherCallData.DefaultForceInvokeDispatcherCallData)
      );
    }

    private void ConnectionRecoveryTimer_Tick(object state)
    {
      // The recovery check only runs while offline without the user forcing it, and not while
      // asleep, locked, waking up or starting up.
      if (!IsOffline || _settingsHandler.GeneralSettings.ForceOffline || ViewModelBase.IsMachineInSleep || ViewModelBase.IsMachineLocked || PcWakeUpInProgress || AppStartingUp)
      {
        return;
      }

      _dispatcherWrapper.InvokeAsync(Application.Current, async () =>
      {
        await _networkChangeSemaphore.WaitAsync();
        try
        {
          // Checked again after taking the semaphore, because a network-status handler holding it
          // may already have changed offline state.
          if (!IsOffline || _settingsHandler.GeneralSettings.ForceOffline)
          {
            return;
          }

          // One retry only. This path can only leave offline mode: a failed check just returns
          // without notifying or changing anything.
          bool connected = await _networkService.IsConnectedAsync(maxRetries: 1, delayBetweenRetriesMiliseconds: 800);
          if (!connected)
          {
            return;
          }

          GarlelioLogger.AddInfo("Connection recovery check: internet is reachable again, leaving offline mode.");
          _networkService.NotifyConnectionRestored();
          await SetIsOfflineAsync(isOffline: false, setStrategy: OfflineSetStrategy.REFRESH_ALL_ONLY_IF_COME_BACK_ONLINE);

          if (_localDataHandler?.DataContainer?.Data != null)
          {
            SetLoadMoreVisible();
          }
        }
        catch (Exception e)
        {
          GarlelioLogger.AddError(e);
        }
        finally
        {
          _networkChangeSemaphore.ReleaseSafe();
        }
      }, DispatcherCallData.DefaultForceInvokeDispatcherCallData);
    }

    public ICommand AutoTrackerOpenCommand
    {
      get
      {
        // Each command below is built on first access and cached in its backing field, so bindings
        // always get the same instance.
        return _autoTrackerOpenCommand ??
          (_autoTrackerOpenCommand = new RelayCommand(async _ => await OpenAutoTrackerWindowAsync()));
      }
    }

    public ICommand ChangeWorkspaceCommand
    {
      get
      {
        return _changeWorkspaceCommand ??
         (_changeWorkspaceCommand = new RelayCommand(async param => await _workspaceHandler.ChangeWorkspaceAsync(new ChangeWorkspaceConfig(param?.ToString(), _httpErrorHandler))));
      }
    }

    public ICommand GarlelioHelpCommand
    {
      get { return _garlelioHelpCommand ?? (_garlelioHelpCommand = new RelayCommand(_ => GarlelioHelpMenu())); }
    }

    public ICommand CloseBannerCommand
    {
      get
      {
        return _closeBannerCommand ??
          (_closeBannerCommand = new RelayCommand(CloseBanner));
      }
    }

    public ICommand ChangeTimeZoneCommand
    {
      get
      {
        return _changeTimeZoneCommand ??
         (_changeTimeZoneCommand = new RelayCommand(async _ =>
         {
           // Reuses an open preferences window, giving it the time tracker as owner and bringing
           // it forward. Otherwise it builds a new one on the Account Settings tab.
           await _dispatcherWrapper.InvokeAsync(Application.Current, async () =>
           {
             try
             {
               PreferencesView preferencesView = GarlelioWindow.PreferenceWindow;
               if (preferencesView != null)
               {
                 preferencesView.SelectAccountSettingsTab();
                 preferencesView.Owner = GarlelioWindow.TimeTrackerWindow;
                 preferencesView.Activate();
               }
               else
               {
                 preferencesView = new PreferencesView(new PreferencesViewModel(this, _themeHandler, _shortcutsHandler, ProjectsHandler, TasksHandler, _localDataHandler, _languageHandler, PomodoroFeature, _autoLoggingHandler, _settingsHandler, ReminderService, _userHandler, _timeZoneSyncHandler, RedirectionHandler, _dispatcherWrapper), false)
                 {
                   Owner = GarlelioWindow.TimeTrackerWindow
                 };
                 preferencesView.SelectAccountSettingsTab();
                 preferencesView.Show();
               }

               // In aggregate time view workspaces the machine's IANA zone is synced right after
               // the preferences window is shown. Errors are logged and not shown to the user.
               if (ViewModelBase.ActiveWorkspace?.IsAggregateTimeView() == true)
               { await _timeZoneSyncHandler.TrySyncTimeZoneAsync(TimeZoneUtil.GetLocalIanaId(), ViewModelBase.CurrentUser, ViewModelBase.ActiveWorkspace.id, true, ViewModelBase.CreateDefaultApiConfigData(), null, GarlelioWindowEnum.TIME_TRACKING).ConfigureAwait(false); }
             }
             catch (Exception e)
             { GarlelioLogger.AddError(e); }
           });
         }));
      }
    }

    public ICommand ContinueCommand
    {
      get
      {
        return _continueCommand ??
              (_continueCommand = new RelayCommand(async timeEntryId =>
              {
                // Guards against repeated clicks while a continue is running. The flag is reset in
                // finally, so a failed continue does not block later ones.
                if (_continueClicked) return;

                try
                {
                  _continueClicked = true;
                  await ContinueTimeEntryAsync(timeEntryId?.ToString(), true);
                }
                finally
                {
                  _continueClicked = false;
                }
              }));
      }
    }
    public ICommand ContinueTrayCommand
    {
      get
      {
        return _continueTrayCommand ??
              (_continueTrayCommand = new RelayCommand(async _ => await ContinueTrayAsync()));
      }
    }
    public ICommand ContinueTrayOrStopCommand
    {
      // Evaluated on every read, so the tray item switches between continue and stop as IsStarted
      // changes.
      get { return !IsStarted ? ContinueTrayCommand : StopCommand; }
    }

    public ICommand DeleteCommand
    {
      get
      {
        // The second argument is the CanExecute check, so deletion is disabled when
        // TimeEntryHandler rejects the parameter.
        return _deleteCommand ??
              (_deleteCommand = new RelayCommand(async entryIds => await DeleteAsync(entryIds, GarlelioWindow.TimeTrackerWindow), TimeEntryHandler.CanDeleteTimeEntry));
      }
    }

    public ICommand DescriptionComboBoxEnterCommand
    {
      get
      {
        return _descriptionComboBoxEnterCommand ??
              (_descriptionComboBoxEnterCommand = new RelayCommand(async _ => await DescriptionComboBoxEnterAsync()));
      }
    }
    public ICommand DescriptionComboBoxSelectionConfirmedCommand
    {
      get
      {
        return _descriptionComboBoxSelectionConfirmedCommand ??
              (_descriptionComboBoxSelectionConfirmedCommand = new RelayCommand(async selectedItem => await ComboBoxDescriptionSelectionChangedAsync(selectedItem)));
      }
    }

    public ICommand DiscardCommand
    {
      get
      {
        return _discardCommand ??
              (_discardCommand = new RelayCommand(async _ => await DiscardAsync(Application.Current.MainWindow, LocalizationStrings.DiscardQuestion)));
      }
    }
    public ICommand DuplicateCommand
    {
      get
      {
        return _duplicateCommand ??
              (_duplicateCommand = new RelayCommand(async param => await DuplicateAsync(param, GarlelioWindow.TimeTrackerWindow), TimeEntryHandler.CanDuplicateTimeEntry));
      }
    }
    public ICommand LoadMoreCommand
    {
      get
      {
        return _loadMoreCommand ??
              (_loadMoreCommand = new RelayCommand(async _ => await LoadMoreAsync()));
      }
    }

    public ICommand LogOutCommand
    {
      get
      {
        return _logOutCommand ??
          (_logOutCommand = new RelayCommand(async _ => await LogoutUserAsync(null, "LogOutCommand")));
      }
    }

    public ICommand ModeCommand
    {
      get
      {
        return _modeCommand ??
              (_modeCommand = new RelayCommand(timerMode => { SetTrackingMode((timerMode is bool b && b) ? TimeTrackingMode.TIMER : TimeTrackingMode.MANUAL, true, true); }));
      }
    }
    public ICommand NewEntrtyTrayCommand
    {
      get
      {
        // Manual mode opens the details window, timer mode starts a timer, and any other mode
        // starts a break.
        return TimeTrackingMode == TimeTrackingMode.MANUAL ? OpenDetailsCommand : (TimeTrackingMode == TimeTrackingMode.TIMER ? StartCommand : StartBreakCommand);
      }
    }
    public ICommand OpenDetailsCommand
    {
      get
      {
        return _openDetailsCommand ??
          (_openDetailsCommand = new RelayCommand(async _ =>
           {
             // The analytics call runs on the thread pool and is not awaited, so opening the
             // details window never waits for it.
             _ = Task.Run(() => _dataAnalyticsHandler.SaveSingleDataAnalytics("Time Tracker", "Add Time Entry Manual", "Time Tracker > Manual Add > Add"));
             await _detailsWindowHandler.HandleDetailsWindowForNewEntryAsync(TimeEntryDescription, ManualModeDurationTime);
           })
         );
      }
    }

    public ICommand PreferencesCommand
    {
      get
      {
        return _preferencesCommand ??
          (_preferencesCommand = new RelayCommand(async _ => await OpenPreferencesWindowAsync(false)));
      }
    }
    public ICommand QuitCommand
    {
      get
      {
        return _quitCommand ?? (_quitCommand = new RelayCommand(_ => { OnExitApplication(); }));
      }
    }
  }
}
