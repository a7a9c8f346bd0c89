/*
 * Reacts to operating-system and app events for the time tracker: token changes, session lock and
 * unlock, sleep and resume, clock changes, shutdown, and language or theme switches.
 * SubscribeToEventsOnStart attaches the handlers. On suspend, UnsubscribeFromAllEventsOnSuspend
 * detaches some of them, stops the token refresh timer, drops the socket and sets
 * _unsubscribedFromManiEvents. WakeUpAsync is serialized by _pcWakeUpSemaphore. It restores the
 * auto tracker, offline state and screenshots, then re-attaches the handlers if that flag is set.
 * IsMachineInSleep and IsMachineLocked are set by the suspend and lock handlers, cleared only by
 * WakeUpAsync, and gate other handlers in the meantime.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using RenraNix.Helpers;
using RenraNix.DispatcherWrapper;
using RenraNix.ScreenshotRecording;
using RenraNix.View;
using RenraNix.View.Modals;
using RenraNix.View.Modals.Base;
using RenraNix.ViewModels.Base;
using RenraNix.ViewModels.Interfaces;
using RenraNix.Localization;
using CommunityToolkit.Mvvm.Messaging;
using NodaTime;
using Garlelio.Shared.Enums;
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Logger;
using Garlelio.Shared.Model;
using Garlelio.Shared.Model.Base;
using Garlelio.Shared.Model.Config;
using Garlelio.Shared.Model.Survey;
using Garlelio.Shared.Model.Token;
using Garlelio.Shared.Services;
using Garlelio.Shared.WebSockets;
using CSharpFunctionalExtensions;
using Microsoft.Win32;
using WK.Libraries.WTL;
using Windows.Networking.Connectivity;
using Timer = System.Timers.Timer;

#nullable enable

namespace RenraNix.ViewModels
{
	public partial class TimeTrackerViewModel : ViewModelBase, ITimeTrackerViewModel, IAccountSettingsChangedListener
	{
		/// <summary>
		/// Stores a copy of the new token in Jwt. The socket is re-initialized only when one exists
		/// and its token differs from a non-blank new token; SocketServiceOnSocketChanged keeps
		/// Socket current for this comparison.
		/// </summary>
		private void OnTokenHandlerOnTokenChanged(AuthToken newAuthToken)
		{
			Jwt = new AuthToken(newAuthToken);

			if (Socket != null)
			{
				if (! string.IsNullOrWhiteSpace(newAuthToken?.token) && Socket.Token != newAuthToken.token)
				{
					// Started without awaiting, so the handler returns before the socket is
					// rebuilt.
					InitializeSocketAsync();
				}
			}
		}

		/// <summary>
		/// Assigns every collection before calling UpdateDataContainer, so the local data handler
		/// works on the full, current set.
		/// </summary>
		private void PopulateAndUpdateDataContainer()
		{
			_localDataHandler.DataContainer.User = CurrentUser;
			_localDataHandler.DataContainer.Workspaces = Workspaces;
			_localDataHandler.DataContainer.Permissions = Permissions;
			_localDataHandler.DataContainer.Roles = Roles;
			_localDataHandler.DataContainer.UserWorkCapacity = UserWorkCapacity;
			_localDataHandler.DataContainer.CustomFields = CustomFieldsHandler.WorkspaceCustomFields;
			_localDataHandler.DataContainer.Currencies = Currencies;
			_localDataHandler.UpdateDataContainer();
		}
		
		/// <summary>
		/// Leaves ActiveWorkspace untouched when the domain id is blank. It sets ActiveWorkspace to
		/// null when no workspace id matches. Both cases log a warning and skip the rest.
		/// </summary>
		private async Task SetupActiveWorkspaceAsync(bool loadLocalSettings = true)
		{
			if (string.IsNullOrWhiteSpace(DomainInfo?.ActiveWorkspaceId))
			{
				GarlelioLogger.AddWarning("Active workspace cannot be set as DomainInfo.ActiveWorkspaceId is null/empty");
				return;
			}
			
			ActiveWorkspace = Workspaces?.FirstOrDefault(x => x.id == DomainInfo.ActiveWorkspaceId);

			if (ActiveWorkspace == null)
			{
				GarlelioLogger.AddWarning($"Active workspace is null. User name:{CurrentUser?.name}, Workspaces count:{Workspaces?.Count}");
				return;
			}

			if (loadLocalSettings)
			{
				_settingsHandler.LoadLocalWorkspaceSettings(ActiveWorkspace.id);
			}

			// A stable sort on a bool key moves the workspace named like the active one to the
			// front and keeps the rest in order. For example, [A, B, C] with B active becomes [B,
			// A, C]. A null active name leaves the order unchanged.
			_workspaces = _workspaces?.OrderByDescending(ws => ActiveWorkspace.name != null && ws.name == ActiveWorkspace.name).ToList();
			
			await GarlelioWindow.TimeTrackerWindow.SetWorkspacesInSubmenuAsync(_workspaces).ConfigureAwait(false);
			
			// Raised after the switch so bindings re-read workspace-dependent values. Static
			// properties go through NotifyStaticPropertyChanged. After ConfigureAwait(false)
			// above, these may run off the UI thread.
			OnPropertyChanged(nameof(Workspaces));
			NotifyStaticPropertyChanged(nameof(IsBreakModeEnabled));
			NotifyStaticPropertyChanged(nameof(DurationFormat));
			NotifyStaticPropertyChanged(nameof(NumberFormat));
			NotifyStaticPropertyChanged(nameof(ManualEnabled));
			NotifyStaticPropertyChanged(nameof(BillableVisible));

			CheckForSurveyInBackground(ActiveWorkspace?.id);
		}
		
		/// <summary>
		/// Runs on the application dispatcher and does nothing for a blank id or while the time
		/// tracker window is absent. It waits until that window has finished initializing before
		/// touching any modal.
		/// </summary>
		private void CheckForSurveyInBackground(string workspaceId)
		{
			if (string.IsNullOrWhiteSpace(workspaceId))
			{
				return;
			}
			
			_dispatcherWrapper.InvokeAsync(Application.Current, async () =>
			{
				TimeTrackerView timeTracker = GarlelioWindow.TimeTrackerWindow;

				if (timeTracker == null)
				{
					return;
				}
				
				await timeTracker.InitializationTaskCompletionSource.Task;

				try
				{
					SurveyViewModel surveyVM = GarlelioWindow.SurveyModal?.DataContext as SurveyViewModel;
					string currentOpenedSurveyWorkspaceId = surveyVM?.WorkspaceId;

					// A survey modal open for another workspace is closed first. If one is open
					// for this same workspace, the check below returns without showing a second
					// one.
					if (! string.IsNullOrWhiteSpace(currentOpenedSurveyWorkspaceId) && currentOpenedSurveyWorkspaceId != workspaceId)
					{
						await GarlelioWindow.CloseRenraNixSafeAsync(GarlelioWindowEnum.SURVEY_MODAL);
					}

					// When offline, the locally stored pending survey is read. When online, the
					// server copy is fetched and then saved locally, so the offline path has
					// something to show.
					SurveyGetData? surveyData = IsOffline
						? await _localDataHandler.GetPendingSurveyDataAsync(workspaceId)
						: await _userHandler.GetSurveyDataAsync(workspaceId, CreateDefaultApiConfigData());

					if (surveyData is null || ! surveyData.showSurvey || currentOpenedSurveyWorkspaceId == workspaceId)
					{
						return;
					}

					// This flag stays true until the finally block, on every path: cancel, failure
					// or success.
					SurveyIsInProgress = true;

					if (! IsOffline)
					{
						await _localDataHandler.SaveSurveyOfflineDataAsync(surveyData, workspaceId);
					}

					var surveyVm = new SurveyViewModel(surveyData, workspaceId, _dispatcherWrapper);
					var surveyModal = new SurveyModal(surveyVm) { Owner = timeTracker };
					DialogResult<SurveyPostData> dialogResult = await surveyModal.ShowModalAsync();

					// On cancel or an empty result nothing is posted, and the local copy stays for
					// a later check.
					if (dialogResult == null || ! dialogResult.IsSuccess || dialogResult.Result == null)
					{
						return;
					}
					
					// Posting comes before the local copy is removed. If posting throws, the catch
					// returns and the copy is kept.
					await _userHandler.PostSurveyAsync(dialogResult.Result, workspaceId, CreateDefaultApiConfigData(_httpErrorHandler));
					await _localDataHandler.RemoveSurveyOfflineDataAsync(workspaceId);
					await GarlelioWindow.RestoreGarlelioWindowAsync(GarlelioWindowEnum.TIME_TRACKING);
				}
				catch
				{
					return;
				}
				finally
				{
					SurveyIsInProgress = false;
				}
			});
		}
		
		/// <summary>
		/// Token and theme handlers are attached on the calling thread; the rest are attached
		/// through the dispatcher on the application thread. Power, time-change and session-ending
		/// handlers are not detached on suspend, so they stay attached across sleep.
		/// </summary>
		private void SubscribeToEventsOnStart()
		{
			_tokenHandler.ObtainTokenFailed += OnTokenHandlerOnObtainTokenFailed;
			_tokenHandler.TokenChanged += OnTokenHandlerOnTokenChanged;
			ThemeListener.ThemeSettingsChanged += _themeHandler.ThemeSettingsHasChanged;

			_dispatcherWrapper.Invoke(Application.Current, () =>
			                                               {
				                                               NetworkInformation.NetworkStatusChanged += NetworkInformation_NetworkStatusChanged;
				                                               SystemEvents.SessionSwitch += SystemEvents_SessionSwitch;
				                                               SystemEvents.PowerModeChanged  += SystemEvents_PowerModeChanged;
				                                               SystemEvents.TimeChanged  += SystemEvents_TimeChanged;
				                                               Application.Current.SessionEnding  += Current_SessionEnding;
			                                               });
		}

		/// <summary>
		/// Skipped while offline, asleep, locked or without a main window. ClearCachedData makes
		/// TimeZoneInfo re-read the local zone before the workspace time zone is checked. The
		/// callback refreshes time entries, and a full refresh follows.
		/// </summary>
		private async void SystemEvents_TimeChanged(object? sender, EventArgs e)
		{
			if (IsOffline || IsMachineInSleep || IsMachineLocked || Application.Current.MainWindow == null)
			{
				return;
			}
			
			TimeZoneInfo.ClearCachedData();
			
			await _timeZoneSyncHandler.CheckAndSyncWorkspaceTimeZoneAsync(CurrentUser, ActiveWorkspace, true, CreateDefaultApiConfigData(),
				async () =>
				{
					await RefreshTimeEntriesListAsync(true);
				}, GarlelioWindowEnum.DETAILS)
				.ConfigureAwait(false);
			await RefreshAllAsync(new LoadDataConfig(true, true));
		}

		/// <summary>
		/// Any entry that is not time off gets the Break label, regular entries included.
		/// CurrentEntryIsRegular is what tells them apart.
		/// </summary>
		private void UpdateTypeDetails(TimeEntry? timeEntry)
		{
			CurrentEntryIsRegular = timeEntry.IsRegular();
			CurrentEntryType = timeEntry.IsTimeOffEntry() ? LocalizationStrings.TimeOff : LocalizationStrings.Break;
		}

		/// <summary>
		/// Only BREAK counts as non-regular. Every other mode is labelled as a time entry.
		/// </summary>
		private void UpdateTypeDetails(TimeTrackingMode timeTrackingMode)
		{
			CurrentEntryIsRegular = timeTrackingMode != TimeTrackingMode.BREAK;
			CurrentEntryType = timeTrackingMode == TimeTrackingMode.BREAK ? LocalizationStrings.Break : LocalizationStrings.TimeEntry;
		}
		
		/// <summary>
		/// StopTracking is told whether the stop comes from sleep or lock. The view model is then
		/// disposed and nulled, so a repeated call skips those steps and only stops the
		/// auto-logging timers again.
		/// </summary>
		public void StopAutoTracker()
		{
			AtViewModel?.StopTracking(IsMachineInSleep || IsMachineLocked);
			AtViewModel?.Dispose();
			AtViewModel = null;
			_autoLoggingHandler.StopAutoLoggingTimers();
		}

		/// <summary>
		/// On shutdown the last tracked item is updated regardless of settings. Stopping the timer
		/// additionally requires a started timer, an enabled application and the
		/// AutoStopTimerShutDown setting.
		/// </summary>
		private void Current_SessionEnding(object? sender, SessionEndingCancelEventArgs e)
		{
			if (e.ReasonSessionEnding == ReasonSessionEnding.Shutdown)
			{
				AtViewModel?.UpdateLastTrackedItem();
			}

			if (e.ReasonSessionEnding != ReasonSessionEnding.Shutdown || ! IsStarted || ! IsApplicationEnabled || ! _settingsHandler.TimeTrackingSettings.AutoStopTimerShutDown)
			{
				return;
			}

			try
			{
				GarlelioLogger.AddDebug("Shutdown event started");
				// The stop data is recorded locally before the stop runs, with the end time
				// truncated to whole seconds. This keeps a record even if StopTimerAsync does not
				// finish.
				_localDataHandler.AddStopEntryData(new StopEntryData
				                                   {
					                                   EntryId = CurrentTimeEntry?.id, UserId = CurrentUser?.id, WorkspaceId = ActiveWorkspace?.id,
					                                   EndTime = DateTimeUtil.GetDateIgnoreMiliseconds(DateTimeUtil.CurrentUtcTime)
				                                   });
				
				StopTimerConfig config = new(false, null, true, false) { FromShutdownEvent = true };
				// Running StopTimerAsync on the thread pool lets this thread block without the
				// async work needing it to continue. The wait is capped at 3 seconds; on timeout
				// the task may still be running while settings are saved.
				bool completed = Task.Run(async () => { await StopTimerAsync(config); }).Wait(TimeSpan.FromSeconds(3));

				if (! completed)
				{
					GarlelioLogger.AddWarning("Shutdown event timed out waiting for stop timer task");
				}

				SaveSettings();
				GarlelioLogger.AddDebug("Shutdown event finished");
			}
			catch (Exception ex)
			{
				GarlelioLogger.AddError(ex);
			}
			finally
			{
				GarlelioLogger.AddDebug("Shutdown event finally block");
			}
		}

		/// <summary>
		/// Resume hands off to WakeUpAsync on the thread pool. On suspend, the sleep flag is set
		/// first so other handlers back off. Then the timer is optionally stopped (not awaited),
		/// events are detached, screenshots and the auto tracker stop, and secondary windows close.
		/// </summary>
		private void SystemEvents_PowerModeChanged(object? sender, PowerModeChangedEventArgs e)
		{
			switch (e.Mode)
			{
				case PowerModes.Resume:
					Task.Run(async () => {await WakeUpAsync(WakeUpTriggerSource.PowerResume); });
					break;
				case PowerModes.Suspend:
					GarlelioLogger.AddDebug("Sleep started");
					IsMachineInSleep = true;

					if (_settingsHandler.TimeTrackingSettings.AutoStopTimerSleep && IsStarted && IsApplicationEnabled)
					{
						GarlelioLogger.AddDebug($"Stopping timer on sleep. RF populated:{! CurrentTimeEntry.HasMissingRequiredFields}");
						StopTimerAsync(new StopTimerConfig(false, null, true, true));
					}

					UnsubscribeFromAllEventsOnSuspend();
					_screenshots?.StopTakingScreenshots();
					StopAutoTracker();
					GarlelioWindow.CloseRenraNixSafeAsync(GarlelioWindowEnum.PREFERENCES, GarlelioWindowEnum.DETAILS, GarlelioWindowEnum.INFO_MODAL);
					GarlelioLogger.AddDebug("Sleep finished.");
					break;
			}
		}

		/// <summary>
		/// Lock mirrors the suspend path, but it keeps event subscriptions, the token timer and
		/// screenshots running. Unlock runs WakeUpAsync tagged SessionUnlock.
		/// </summary>
		private void SystemEvents_SessionSwitch(object? sender, SessionSwitchEventArgs e)
		{
			switch (e.Reason)
			{
				case SessionSwitchReason.SessionLock:
					IsMachineLocked = true;
					GarlelioLogger.AddDebug("Lock started.");

					if (_settingsHandler.TimeTrackingSettings.AutoStopTimerLock && IsStarted && IsApplicationEnabled)
					{
						GarlelioLogger.AddDebug($"Stopping timer on lock. RF populated:{! CurrentTimeEntry.HasMissingRequiredFields}");
						StopTimerAsync(new StopTimerConfig(false, null, true, true));
					}

					StopAutoTracker();
					GarlelioWindow.CloseRenraNixSafeAsync(GarlelioWindowEnum.PREFERENCES, GarlelioWindowEnum.DETAILS, GarlelioWindowEnum.INFO_MODAL);
					GarlelioLogger.AddDebug("Lock finished.");
					break;
				case SessionSwitchReason.SessionUnlock:
					Task.Run(async () => {await WakeUpAsync(WakeUpTriggerSource.SessionUnlock); });
					break;
			}
		}

		/// <summary>
		/// WaitAsync(0) only tries to take the semaphore. If resume and unlock fire together, the
		/// first call does the work, and the second logs and returns without running any of the
		/// body, including the finally block.
		/// </summary>
		private async Task WakeUpAsync(WakeUpTriggerSource triggerSource)
		{
			if (! await _pcWakeUpSemaphore.WaitAsync(0))
			{
				GarlelioLogger.AddDebug($"WakeUp locked. {triggerSource} is yielding to existing process.");
				return;
			}

			try
			{
				GarlelioLogger.AddDebug($"WakeUp routine started from source: {triggerSource}.");

				// Waits 3 seconds before re-initializing the auto tracker or checking the network.
				await Task.Delay(3000);

				await _dispatcherWrapper.InvokeAsync(Application.Current, () =>
				                                                          {
					                                                          InitializeAutoTracker(_settingsHandler.AutoTrackerSettings.IsStarted);
				                                                          });

				if (_settingsHandler.GeneralSettings.ForceOffline)
				{
					await SetIsOfflineAsync(true);
				}
				else
				{
					bool connected = await _networkService.IsConnectedAsync();
					// An unlock refreshes everything only if the app comes back online. A power
					// resume refreshes whenever it is online.
					await SetIsOfflineAsync(! connected, true, triggerSource == WakeUpTriggerSource.SessionUnlock ? OfflineSetStrategy.REFRESH_ALL_ONLY_IF_COME_BACK_ONLINE : OfflineSetStrategy.REFRESH_ALL_IF_ONLINE);
				}
				
				// Screenshots restart only while tracking with screenshots enabled. Because the
				// check is `!= true`, a null _screenshots counts as not running, and the `?.` call
				// then does nothing.
				if (IsStarted && IsScreenShotsEnabled)
				{
					if (_screenshots?.IsScreenshotsTimerRunning != true)
					{
						_screenshots?.StartTakingScreenshots();
					}
				}
			}
			catch (Exception ex)
			{
				GarlelioLogger.AddError(ex, $"WakeUp routine failed from source: {triggerSource}.");
			}
			finally
			{
				// Clearing the flags here means they reset even if the routine threw.
				IsMachineLocked = false;
				IsMachineInSleep = false;
				
				// Only a power resume restarts the token refresh, because only suspend stopped it.
				// Without a Jwt, the stored tokens are validated instead.
				if (triggerSource == WakeUpTriggerSource.PowerResume)
				{
					if (Jwt != null)
					{
						_tokenHandler.RestartRefreshTokenTimer(Jwt, Boot, DomainInfo?.SubdomainName);
					}
					else
					{
						await ValidateExistingTokensAsync();
					}
				}
				
				// Re-attaches only after a suspend detached the handlers. An unlock after a plain
				// lock skips this, which avoids attaching SessionSwitch twice.
				if (_unsubscribedFromManiEvents)
				{
					SubscribeToAllEventsOnResume();
				}
				
				GarlelioLogger.AddDebug($"WakeUp routine finished: {triggerSource}");
				_pcWakeUpSemaphore.ReleaseSafe();
			}
		}

		/// <summary>
		/// Does nothing until the time tracker window exists. It refreshes the localized labels,
		/// then forwards the language to each open window whose DataContext implements
		/// ILanguageAware. The submenu rebuild is not awaited.
		/// </summary>
		public void LanguageChanged(Language language)
		{
			TimeTrackerView timeTracker = GarlelioWindow.TimeTrackerWindow;

			if (timeTracker == null)
			{
				return;
			}
			
			UpdateDataManager(true);
			OnPropertyChanged(nameof(NoClientsYetLabel));
			OnPropertyChanged(nameof(NoMatchingClientsLabel));
			OnPropertyChanged(nameof(NoMatchingProjectsLabel));
			OnPropertyChanged(nameof(NoMatchingTasksLabel));
			OnPropertyChanged(nameof(NoProjectsYetLabel));
			OnPropertyChanged(nameof(NoTasksYetLabel));
			OnPropertyChanged(nameof(DescriptionWatermark));
			OnPropertyChanged(nameof(UseManualText));
			OnPropertyChanged(nameof(ContinueTrayText));
			LoadMoreButtonText = LocalizationStrings.LoadMore;
			UpdateDetailsForEntry(CurrentTimeEntry);
			timeTracker.SetWorkspacesInSubmenuAsync(Workspaces);
			UpdateTypeDetails(TimeTrackingMode);

			foreach (var window in Application.Current.Windows.OfType<Window>())
			{
				if (window.DataContext is ILanguageAware languageAware)
				{
					languageAware.LanguageChanged(language);
				}
			}
		}

		/// <summary>
		/// Follows the same pattern for themes: open windows whose DataContext implements
		/// IThemeAware are notified first, then the tray icon, submenu, details and panel
		/// background are refreshed.
		/// </summary>
		private void ThemeChanged(string theme)
		{
			TimeTrackerView timeTracker = GarlelioWindow.TimeTrackerWindow;

			if (timeTracker == null)
			{
				return;
			}
			
			foreach (var window in Application.Current.Windows.OfType<Window>())
			{
				if (window.DataContext is IThemeAware themeAware)
				{
					themeAware.ThemeChanged(theme);
				}
			}

			timeTracker.TrayIcon.UpdateDefaultStyle();
			timeTracker.SetWorkspacesInSubmenuAsync(Workspaces);
			UpdateDetailsForEntry(CurrentTimeEntry);
			OnPropertyChanged(nameof(TimeEntryStartStopPanelBackground));
			UpdateTypeDetails(TimeTrackingMode);
		}

		private void SocketServiceOnSocketChanged(GarlelioSocket socket)
		{
			Socket = socket;
		}

		/// <summary>
		/// Does nothing when no ExitApplication delegate is attached. Settings are saved before
		/// exit, and the last tracked item is updated only while the tracker is active.
		/// </summary>
		private void OnExitApplication()
		{
			if (ExitApplication == null)
			{
				return;
			}

			GarlelioLogger.AddInfo("App quit.");
			SaveSettings();

			if (TrackerActive)
			{
				AtViewModel?.UpdateLastTrackedItem();
			}

			ExitApplication();
		}
		
		/// <summary>
		/// Re-adds the handlers removed on suspend and clears the flag. The socket and token timer
		/// are not restored here; WakeUpAsync and the token handlers take care of them.
		/// </summary>
		private void SubscribeToAllEventsOnResume()
		{
			SystemEvents.SessionSwitch += SystemEvents_SessionSwitch;
			NetworkInformation.NetworkStatusChanged += NetworkInformation_NetworkStatusChanged;
			ThemeListener.ThemeSettingsChanged += _themeHandler.ThemeSettingsHasChanged;
			_languageHandler.LanguageChanged += LanguageChanged;
			_appUpdateHandler.PendingUpdateStatusChanged += OnAppUpdateHandlerOnPendingUpdateStatusChanged;
			_unsubscribedFromManiEvents = false;
		}

		/// <summary>
		/// Besides detaching, this stops the token refresh timer and disposes the socket without
		/// awaiting it. The flag tells WakeUpAsync to re-attach.
		/// </summary>
		private  void UnsubscribeFromAllEventsOnSuspend()
		{
			SystemEvents.SessionSwitch -= SystemEvents_SessionSwitch;
			NetworkInformation.NetworkStatusChanged -= NetworkInformation_NetworkStatusChanged;
			ThemeListener.ThemeSettingsChanged -= _themeHandler.ThemeSettingsHasChanged;
			_languageHandler.LanguageChanged -= LanguageChanged;
			_appUpdateHandler.PendingUpdateStatusChanged -= OnAppUpdateHandlerOnPendingUpdateStatusChanged;
			
			_tokenHandler.StopRefreshTokenTimer();
			_socketService.DisposeSocketAsync();
			_unsubscribedFromManiEvents = true;
		}

		/// <summary>
		/// Skipped during startup. The error shows only when online and the user's time zone
		/// setting has a different UTC offset from the local zone. A null user or null settings are
		/// passed through as is.
		/// </summary>
		public void RefreshTimeZoneMismatchErrorVisibility()
		{
			if (AppStartingUp)
			{
				return;
			}
			
			TimeZoneMismatchErrorVisible = ! IsOffline && ! TimeZoneUtil.SameUtcOffset(CurrentUser?.settings?.timeZone, TimeZoneUtil.GetLocalIanaId());
		}

		/// <summary>
		/// Only ever sets EmptyVisible to true. A null list yields a null Count, which does not
		/// equal 0, so it leaves the flag alone.
		/// </summary>
		public void CheckNoEntries()
		{
			if (_localDataHandler.DataContainer.Data.timeEntriesList?.Count == 0)
			{
				EmptyVisible = true;
			}
		}
		
		/// <summary>
		/// Returns for a missing or empty list. Otherwise it picks the most recently created
		/// stopped entry that has an id, and returns if there is none. In TIMER mode the entry
		/// opens in the details window; in other modes it is continued directly by id.
		/// </summary>
		public async Task ContinueTrayAsync()
		{
			if (_localDataHandler.DataContainer?.Data?.timeEntriesList is not { Count: > 0 })
			{
				return;
			}
			
			TimeEntry? mostRecentEntry = _localDataHandler.DataContainer.Data.timeEntriesList.Where(entry => !entry.IsRunning() && !string.IsNullOrEmpty(entry.id))
				.OrderByDescending(e => e.CreatedDate).FirstOrDefault();

			if (mostRecentEntry == null)
			{
				return;
			}
			
			if (TimeTrackingMode == TimeTrackingMode.TIMER)
			{
				await _detailsWindowHandler.HandleDetailsWindowForExistingEntryAsync(mostRecentEntry, true, true);
			}
			else
			{
				await ContinueTimeEntryAsync(mostRecentEntry.id, true);
			}
		}
	}
}
