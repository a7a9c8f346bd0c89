/*
 * Holds the bindable state and commands of the time tracker window. Most getters are computed from
 * stored fields such as the dashboard mode, the started flag and the application-enabled flags.
 * Because of this, each setter raises change notifications by hand for every computed property
 * that reads its field. Changing the started state also updates screenshots, idle detection,
 * reminders, the shutdown block reason and the tracking mode. Offline switching is serialized by a
 * semaphore: going online revalidates tokens and reopens the socket, going offline disposes the
 * socket, and each change is pushed to the view models of open windows.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net.Http;
using System.Net.WebSockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using RenraNix.DispatcherWrapper;
using Garlelio.Shared.Handlers.Interfaces;
using RenraNix.Handlers.Interfaces;
using RenraNix.Helpers;
using RenraNix.IdleDetection.Interface;
using RenraNix.Localization;
using RenraNix.Pomodoro;
using RenraNix.View;
using RenraNix.ViewModels.Base;
using RenraNix.ViewModels.Interfaces;
using Garlelio.Shared.Enums;
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Logger;
using Garlelio.Shared.Model;
using Garlelio.Shared.Model.Base;
using Garlelio.Shared.Model.Config;
using Garlelio.Shared.Model.Setting;
using Garlelio.Shared.Services.Interfaces;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.AppCenter.Crashes;
using Application = System.Windows.Application;
using Microsoft.Extensions.DependencyInjection;
using static RenraNix.Helpers.GarlelioWindow;
using RenraNix.Handlers;

namespace RenraNix.ViewModels
{
	public partial class TimeTrackerViewModel : ViewModelBase, ITimeTrackerViewModel , IAccountSettingsChangedListener
	{
		/// <summary>
		/// Reuses PreferenceWindow when one exists: it switches to the auto tracker tab if asked,
		/// re-parents the window and activates it. Otherwise it builds a new PreferencesView whose
		/// view model receives this instance and its handlers. All window work goes through the
		/// dispatcher wrapper so WPF objects are touched on the application's thread.
		/// </summary>
		public async Task OpenPreferencesWindowAsync(bool openAutoTrackerTab = false)
		{
			// Read once into a local so the null check and the lambda use the same window
			// reference.
			var preferencesWindow = PreferenceWindow;

			if (preferencesWindow != null)
			{
				await _dispatcherWrapper.InvokeAsync(Application.Current, () =>
				{
					if (openAutoTrackerTab)
						preferencesWindow.SelectAutoTrackerTab();

					// The owner follows the caller: the autotracker window when the auto tracker
					// tab is requested, otherwise the main tracker window.
					preferencesWindow.Owner = openAutoTrackerTab ? AutotrackerWindow : TimeTrackerWindow;
					preferencesWindow.Activate();
				});
			}
			else
			{
				await _dispatcherWrapper.InvokeAsync(Application.Current, () =>
				{
					var preferenceWindow = new PreferencesView(new PreferencesViewModel(this, _themeHandler, _shortcutsHandler, ProjectsHandler, TasksHandler, _localDataHandler, _languageHandler, PomodoroFeature, _autoLoggingHandler, _settingsHandler, ReminderService, _userHandler, _timeZoneSyncHandler, RedirectionHandler, _dispatcherWrapper), openAutoTrackerTab)
					{
						Owner = openAutoTrackerTab ? AutotrackerWindow : TimeTrackerWindow
					};

					preferenceWindow.Show();
				});
			}
		}

		public static string AppVersion => Assembly.GetExecutingAssembly().GetName().Version?.ToString(3);

		public IAccountVerificationHandler AccountVerificationHandler { get; }

		public IRedirectionHandler RedirectionHandler { get; }

		[ObservableProperty]
		private bool _alwaysOnTop;

		public bool AreButtonsEnabled => IsLoaded && IsApplicationEnabled;

		/// <summary>
		/// Reads true while the semaphore's count is zero, meaning a wake-up handler currently
		/// holds it.
		/// </summary>
		public static bool PcWakeUpInProgress => _pcWakeUpSemaphore.CurrentCount == 0;

		/// <summary>
		/// Details open while a timer runs, or at any time in manual mode.
		/// </summary>
		public bool DetailsIsClickable => IsStarted || TimeTrackingMode == TimeTrackingMode.MANUAL;

		public AutoTrackerViewModel AtViewModel { get; set; }

		public string AutoTrackerFeatureDisabledToolTip
		{
			get
			{
				// A missing user counts as non-admin, so the tooltip tells the user to contact an
				// admin.
				bool isAdmin = CurrentUser?.isAdmin ?? false;

				if (!isAdmin)
				{
					return LocalizationStrings.FeatureDisabledContactAdmin;
				}

				return LocalizationStrings.FeatureDisabled;
			}
		}

		/// <summary>
		/// The three play/stop sizes switch between the mini timer (28, 9, 16) and the full
		/// dashboard (40, 16, 20). The CompleteDashboardVisible setter re-raises all three.
		/// </summary>
		public double PlayStopControlButtonsSize
		{
			get
			{
				if (!CompleteDashboardVisible)
					return 28;
				else
					return 40;
			}
		}
		public double PlayStopControlButtonsContentFontSize
		{
			get
			{
				if (!CompleteDashboardVisible)
					return 9;
				else
					return 16;
			}
		}
		public double PlayStopControlButtonsContentImageSize
		{
			get
			{
				if (!CompleteDashboardVisible)
					return 16;
				else
					return 20;
			}
		}
		public string AutoTrackerShortcutText => _shortcutsHandler?.GetShortcutTextByType(Shortcuts.AUTO_TRACKER);

		public IClientsHandler ClientsHandler { get; }

		public TimeSpan ClockTickSpan { get; set; }

		public bool CompleteDashboardVisible
		{
			get
			{
				return _completeDashboardVisible;
			}
			set
			{
				// Any new property computed from the dashboard mode must be added to the
				// notifications below, or bindings to it stay stale.
				if (_completeDashboardVisible == value)
					return;
				_completeDashboardVisible = value;
                OnPropertyChanged("CompleteDashboardVisible");
                OnPropertyChanged("IsTimeEntryListVisible");
                OnPropertyChanged("IsThereAnyTimeEntry");
                OnPropertyChanged("TimeEntryStartStopPanelBackground");
                OnPropertyChanged("PlayStopControlButtonsSize");
                OnPropertyChanged("PlayStopControlButtonsContentFontSize");
                OnPropertyChanged("PlayStopControlButtonsContentImageSize");
            }
		}

		public string ContinueShortcutText => _shortcutsHandler?.GetShortcutTextByType(Shortcuts.CONTINUE_LAST);

		public string ContinueTrayText => IsStarted ? LocalizationStrings.StopTimer : LocalizationStrings.ContinueWithLastEntry;

		[ObservableProperty]
		private bool _currentEntryIsRegular;

		public TimeEntry CurrentTimeEntry
		{
			get
			{
				return _currentTimeEntry;
			}
			set
			{
				if (_currentTimeEntry == value)
					return;
				_currentTimeEntry = value;
				OnPropertyChanged("CurrentTimeEntry");
				// TimeEntryDescription reads through CurrentTimeEntry, so it has to be re-raised
				// whenever the entry object is replaced.
				OnPropertyChanged(nameof(TimeEntryDescription));
			}
		}

		[ObservableProperty]
		private object _currentEntryTagsToolTip;

		[ObservableProperty]
		private string _currentEntryType;

		[ObservableProperty]
		private bool _currentTimeEntryHasTags;

		public ICustomFieldsHandler CustomFieldsHandler { get; }

		public string DescriptionWatermark => GetDescriptionWaterMark();

		public IDurationTimePickerHandler DurationTimePickerHandler { get; set; }

		public StackPanel EntriesStackPanel { get; set; }

		/// <summary>
		/// The "###" placeholder in the localized text is replaced by the current workspace name.
		/// SelectedWorkspaceName re-raises this property when the name changes.
		/// </summary>
		public string Error2FA => LocalizationStrings.Error2FA.Replace("###", _selectedWorkspaceName);

		public Action ExitApplication { get; set; }

		public bool HasUserEverBeenOnPaidPlan { get; set; } = false;

		public IIdleDetector IdleDetector { get; }

		public bool IsApplicationEnabled
		{
			// The effective value also requires the regional server to be enabled and no survey to
			// be running, so setting true does not enable the app while either of those blocks it.
			get { return _isApplicationEnabled && IsRegionalServerEnabled && !SurveyIsInProgress; }
			set
			{
				// There is no equality check, so every assignment raises the full set of
				// enablement notifications.
				_isApplicationEnabled = value;
				OnIsApplicationEnabledChanged();
			}
		}

		public bool SurveyIsInProgress
		{
			get { return _surveyIsInProgress; }
			set
			{
				_surveyIsInProgress = value;
				OnPropertyChanged("SurveyIsInProgress");
				// A survey affects IsApplicationEnabled, so all of its dependents are re-raised.
				OnIsApplicationEnabledChanged();
			}
		}

		public bool IsBreakModeOn => TimeTrackingMode == TimeTrackingMode.BREAK;

		public bool IsLoaded
		{
			get
			{
				return _isLoaded;
			}
			set
			{
				if (_isLoaded == value)
					return;
				_isLoaded = value;
                OnPropertyChanged("IsLoaded");
                OnPropertyChanged("AreButtonsEnabled");
            }
		}
		public bool IsManualButtonEnabled
		{
			get
			{
				return _isManualButtonEnabled && IsApplicationEnabled;
			}
			set
			{
				SetProperty(ref _isManualButtonEnabled, value);
			}
		}
		public bool IsManualModeOn => TimeTrackingMode == TimeTrackingMode.MANUAL;

		/// <summary>
		/// In timer mode the manual tray item also needs ManualEnabled; in any other mode
		/// TrayModeEnabled alone decides.
		/// </summary>
		public bool IsManualModeTrayEnabled => TimeTrackingMode switch
		{
			TimeTrackingMode.TIMER => TrayModeEnabled && ManualEnabled,
			_ => TrayModeEnabled
		};

		public bool IsOffline => _isOffline;
		/// <summary>
		/// Counts as regional only when Boot names a datacenter other than "GLOBAL", compared
		/// case-insensitively. A null Boot, an empty name or "global" all give false.
		/// </summary>
		public bool IsRegionalServer =>
			!string.IsNullOrWhiteSpace(Boot?.targetDatacenter) &&
			!Boot.targetDatacenter.Equals("GLOBAL", StringComparison.OrdinalIgnoreCase);
		public bool IsRegionalServerEnabled
		{
			get
			{
				return _isRegionalServerEnabled;
			}
			set
			{
				if (value == _isRegionalServerEnabled)
					return;

				_isRegionalServerEnabled = value;
				OnPropertyChanged(nameof(IsApplicationEnabled));
				OnPropertyChanged(nameof(AutoTrackerFeatureDisabledToolTip));
				OnPropertyChanged(nameof(AreButtonsEnabled));
				OnPropertyChanged(nameof(IsManualButtonEnabled));
				OnPropertyChanged(nameof(RegionalServerOpacityValue));
				OnPropertyChanged(nameof(TrayModeEnabled));
				OnPropertyChanged(nameof(IsRegionalServerEnabled));
			}
		}
		public bool IsStarted
		{
			get
			{
				// This getter has a side effect: each read recomputes IsManualButtonEnabled, so
				// the manual button turns off while a timer runs or when manual entry is disabled.
				IsManualButtonEnabled = !_started && ManualEnabled;
				return _started;
			}

			set
			{
				if (_started == value)
					return;
				_started = value;

				OnPropertyChanged(nameof(IsStarted));
				OnPropertyChanged(nameof(TrayModeEnabled));
				OnPropertyChanged(nameof(ContinueTrayText));
				OnPropertyChanged(nameof(ContinueTrayOrStopCommand));
				OnPropertyChanged(nameof(DetailsIsClickable));
				OnPropertyChanged(nameof(IsManualModeTrayEnabled));

				// IsScreenShotsEnabled is static, so it is raised through the static notification
				// path.
				NotifyStaticPropertyChanged(nameof(IsScreenShotsEnabled));

				StartedChanged?.Invoke(_started);
				_screenshots?.HandleScreenshotsOnStartedChanged(_started);

				IdleDetector?.HandleIdleTimerOnStartedChanged(_started, CurrentTimeEntry);

				// The reminder interval is stored in minutes and converted to milliseconds, for
				// example 15 minutes gives 900000 ms. The reminder restarts only when the timer
				// stops.
				if (!_started && _settingsHandler.TimeTrackingSettings.IsReminderOn)
					ReminderService.RestartReminderTimer(_settingsHandler.TimeTrackingSettings.RemindMeEveryXMinutes * 60 * 1000);

				// While a timer runs with auto-stop on shutdown enabled, a shutdown block reason
				// is registered on the main window handle. Every other change removes it. Both
				// dispatcher calls are started without being awaited.
				if (_started && _settingsHandler.TimeTrackingSettings?.AutoStopTimerShutDown == true)
				{
					_dispatcherWrapper.InvokeAsync(Application.Current, () =>
					{
						ShutdownBlockReasonCreate(App.MainWindowHandle, "Stopping the timer and syncing your data. Please wait...");
					});
				}
				else
				{
					_dispatcherWrapper.InvokeAsync(Application.Current, () =>
					{
						ShutdownBlockReasonDestroy(App.MainWindowHandle);
					});
				}
                
                if (_started)
                {
                    // On start the mode becomes BREAK only if the current entry is a break entry
                    // and break mode is enabled; otherwise it becomes TIMER. SetTrackingMode is
                    // called only when the mode actually differs.
                    var timeTrackingMode = CurrentTimeEntry?.IsBreakEntry() == true && IsBreakModeEnabled
                        ? TimeTrackingMode.BREAK
                        : TimeTrackingMode.TIMER;

					if(TimeTrackingMode != timeTrackingMode)
                        SetTrackingMode(timeTrackingMode, false, false);
                }
			}
		}

		public bool IsThereAnyTimeEntry
		{
			get
			{
				// A null list compares as not greater than zero, so it counts as empty. In mini
				// timer mode this is always true.
				return (TimeEntries?.Count > 0) || !CompleteDashboardVisible;
			}
		}

		public bool IsTimeEntryListVisible => CompleteDashboardVisible && IsThereAnyTimeEntry;
		public bool IsTimerModeOn => TimeTrackingMode == TimeTrackingMode.TIMER;
		public bool IsTimerStopwatchModeOn => TimeTrackingMode != TimeTrackingMode.MANUAL;

		public string LogOutShortcutText => _shortcutsHandler?.GetShortcutTextByType(Shortcuts.LOG_OUT);

		public Thickness MainGridMargin
		{
			get
			{
				return _mainGridMargin;
			}
			set
			{
				SetProperty(ref _mainGridMargin, value);
			}
		}

		/// <summary>
		/// ActiveWorkspace and its workspaceSettings must be set. A missing customLabels just
		/// leaves the text after "No project " empty, because concatenating null adds nothing.
		/// </summary>
		public string NoProjectGroupingLabelText => LocalizationStrings.NoProject + " " + ActiveWorkspace.workspaceSettings.customLabels?.projectGroupingLabel;

		public string NoProjectLabelText => LocalizationStrings.NoProject + " " + ActiveWorkspace.workspaceSettings.customLabels?.projectLabel;

#pragma warning disable CA1002 // Do not expose generic lists
		public List<Permission> Permissions { get; set; }
#pragma warning restore CA1002 // Do not expose generic lists
		public IPomodoroFeature PomodoroFeature { get; }

		public string PreferencesShortcutText => _shortcutsHandler?.GetShortcutTextByType(Shortcuts.PREFERENCES);

		public BitmapImage ProfilePicture
		{
			get
			{
				// With no picture URL the view falls back to initials; see HasProfilePicture and
				// UserInitials.
				if (string.IsNullOrEmpty(CurrentUser?.profilePicture))
					return null;

				try
				{
					// A new BitmapImage is built on every read. It uses BeginInit and EndInit
					// because UriSource and CreateOptions can only be set between those calls.
					var bitmapImage = new BitmapImage();
					bitmapImage.BeginInit();
					// The URL must be absolute. A malformed or relative value throws, gets logged
					// and yields null instead of breaking the binding.
					bitmapImage.UriSource = new Uri((CurrentUser.profilePicture), UriKind.Absolute);
					// The image's embedded color profile is ignored when it is decoded.
					bitmapImage.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
					bitmapImage.EndInit();

					return bitmapImage;
				}
				catch(Exception ex)
				{
					GarlelioLogger.AddError(ex);
					return null;
				}
			}
		}

		public string UserInitials => AvatarHelper.GetInitials(CurrentUser?.name, CurrentUser?.email);

		public bool HasProfilePicture => !string.IsNullOrEmpty(CurrentUser?.profilePicture);

		public IProjectsHandler ProjectsHandler { get; }

		public string QuitShortcutText => _shortcutsHandler?.GetShortcutTextByType(Shortcuts.QUIT);

		public double RegionalServerOpacityValue
		{
			get
			{
				// Controls are drawn at half opacity whenever the application is disabled for any
				// of the reasons IsApplicationEnabled combines.
				return IsApplicationEnabled ? 1 : 0.5;
			}
		}

		public bool RegionalServerPaymentVisibility
		{
			get { return _regionalServerPaymentVisibility; }
			set { SetProperty(ref _regionalServerPaymentVisibility, value); }
		}

		public IReminderService ReminderService { get; }

		public RolesResult Roles { get; set; }

#pragma warning disable CA1002 // Do not expose generic lists
		public List<Currency> Currencies { get; set; }
#pragma warning restore CA1002 // Do not expose generic lists

		public string SelectedWorkspaceName
		{
			get
			{
				return _selectedWorkspaceName;
			}
			set
			{
				if (_selectedWorkspaceName == value)
					return;
				_selectedWorkspaceName = value;

				OnPropertyChanged(nameof(SelectedWorkspaceName));
				OnPropertyChanged(nameof(Error2FA));
			}
		}

		public string StartStopTimerShortcutText => _shortcutsHandler?.GetShortcutTextByType(Shortcuts.START_STOP_TIMER);

		public string SwitchModeShortcutText => _shortcutsHandler?.GetShortcutTextByType(Shortcuts.MANUAL_TIMER_MODE);
		public string SyncShortcutText => _shortcutsHandler?.GetShortcutTextByType(Shortcuts.SYNC);

		public ITagsHandler TagsHandler { get; }

		public ITasksHandler TasksHandler { get; }

#pragma warning disable CA1002 // Do not expose generic lists
		public List<PeriodEntry> TimeEntries
		{
			get { return _timeEntries; }
			set
			{
				// There is no equality check, so each assignment re-raises the list and the
				// visibility properties computed from it.
				_timeEntries = value;
				OnPropertyChanged(nameof(TimeEntries));
				OnPropertyChanged(nameof(IsThereAnyTimeEntry));
				OnPropertyChanged(nameof(CompleteDashboardVisible));
				OnPropertyChanged(nameof(IsTimeEntryListVisible));

			}
		}
#pragma warning restore CA1002 // Do not expose generic lists

		public string TimeEntryDescription
		{
			get
			{
				// Requires CurrentTimeEntry to be set. Newlines are stripped only for display; the
				// stored description keeps them.
				return CurrentTimeEntry.description.RemoveNewLines();
			}
			set
			{
				// The comparison is against the raw stored description, not the stripped text.
				// Each new value is also cached per tracking mode by the description handler.
				if (value == CurrentTimeEntry.description)
					return;
				CurrentTimeEntry.description = value;
				_descriptionHandler.CacheDescription(value, TimeTrackingMode);
				OnPropertyChanged(nameof(TimeEntryDescription));
			}
		}

		public ITimeEntryHandler TimeEntryHandler { get; }


		/// <summary>
		/// The brush resource key is chosen by the dashboard mode, and the CompleteDashboardVisible
		/// setter re-raises this property.
		/// </summary>
		public Brush TimeEntryStartStopPanelBackground => ResourcesHelper.GetResource<Brush>(CompleteDashboardVisible ? "TimeEntryStartStopPanelBackground" : "TimeEntryStartStopPanelMiniTimerBackground");
		public TimeTrackingMode TimeTrackingMode => _trackingMode;

		public bool TrayModeEnabled
		{
			get
			{
				// Reading IsStarted here also refreshes IsManualButtonEnabled through that
				// getter's side effect.
				return !IsStarted && IsApplicationEnabled;
			}
		}

		public string UseManualText => TimeTrackingMode != TimeTrackingMode.TIMER ? LocalizationStrings.UseTimerMode : LocalizationStrings.UseManualMode;

		public string UserEmail
		{
			get
			{
				return _userEmail;
			}
			set
			{
				if (value == _userEmail)
					return;
				_userEmail = value;
				OnPropertyChanged(nameof(UserEmail));
			}
		}

		public bool VerifyEmailBannerIsVisible
		{
			get
			{
				// The banner shows only on the full dashboard, even when the stored flag is true.
				return _verifyEmailBannerIsVisible && CompleteDashboardVisible;
			}
			set
			{
				if (value == _verifyEmailBannerIsVisible)
					return;
				{
					_verifyEmailBannerIsVisible = value;
					OnPropertyChanged(nameof(VerifyEmailBannerIsVisible));
				}

			}
		}

		public string VerifyYourEmail
		{
			get { return _verifyYourEmail; }
			set { SetProperty(ref _verifyYourEmail, value); }
		}

		public List<Workspace> Workspaces
		{
			get
			{
				return _workspaces;
			}
			set
			{
				SetProperty(ref _workspaces, value);
			}
		}

		public void RenderEntries()
		{
			// Draws the current TimeEntries into EntriesStackPanel, so both must be assigned
			// first.
			TimeEntryHandler.RenderTimeEntries(EntriesStackPanel, TimeEntries);
		}

		/// <summary>
		/// Entry point for all offline and online transitions. The stored flag is updated first,
		/// then the online or offline work runs, and windows are notified only on an actual change.
		/// </summary>
		public async Task SetIsOfflineAsync(bool isOffline, bool startBusyIndicator = true, OfflineSetStrategy setStrategy = OfflineSetStrategy.REFRESH_ALL_IF_ONLINE)
		{
			try
			{
				// The semaphore makes overlapping calls run one after another, so socket setup and
				// teardown never interleave.
				await _isOfflineSemaphore.WaitAsync();

				// The old value is kept to detect a real transition and to decide on the "came
				// back online" refresh.
				bool previousIsOffline = _isOffline;

				_isOffline = isOffline;
				OnPropertyChanged(nameof(IsOffline));

				bool appRefreshed = false;

				// The online work needs a logged-in user. With no user or when offline, the socket
				// is disposed and the workspaces submenu is cleared.
				if (CurrentUser is not null && !_isOffline)
				{
					await ValidateExistingTokensAsync();
					await InitializeSocketAsync();

					// && binds tighter than ||. So REFRESH_ALL_IF_ONLINE always refreshes here,
					// while REFRESH_ALL_ONLY_IF_COME_BACK_ONLINE refreshes only if the previous
					// state was offline, for example offline→online refreshes and online→online
					// does not.
					if (setStrategy == OfflineSetStrategy.REFRESH_ALL_IF_ONLINE || (setStrategy == OfflineSetStrategy.REFRESH_ALL_ONLY_IF_COME_BACK_ONLINE && !_isOffline) && previousIsOffline)
					{
						appRefreshed = true;

						await RefreshAllAsync(new LoadDataConfig(startBusyIndicator, true, true));
					}
				}
				else
				{
					await _socketService.DisposeSocketAsync();

					var timeTrackerWindow = TimeTrackerWindow;
					if (timeTrackerWindow != null)
						await timeTrackerWindow.SetWorkspacesInSubmenuAsync(null);
				}

				// On a real change, every open window whose DataContext implements IOfflineAware
				// is told on the UI thread.
				if (_isOffline != previousIsOffline)
				{
					await _dispatcherWrapper.InvokeAsync(Application.Current, () =>
					{
						foreach (var window in Application.Current.Windows.OfType<Window>())
						{
							if (window.DataContext is IOfflineAware offlineAwareViewModel)
							{
								offlineAwareViewModel.OnOfflineChanged(_isOffline);
							}
						}
					});
				}

				GarlelioLogger.AddInfo($"IsOffline set to {_isOffline}. App was refreshed:{appRefreshed};SetStrategy={setStrategy}");
			}
			catch(Exception ex)
			{
				// Failures are logged and not rethrown. _isOffline may already hold the new value
				// even though later steps did not finish.
				GarlelioLogger.AddError(ex, $"IsOffline set to {isOffline} failed.SetStrategy={setStrategy}.");
			}
			finally
			{
				// Always runs, so the semaphore is released and the time-zone mismatch banner is
				// re-evaluated even after an error.
				_isOfflineSemaphore.ReleaseSafe();

				RefreshTimeZoneMismatchErrorVisibility();
			}
		}

		private string GetDescriptionWaterMark()
		{
			// TIMER and MANUAL get their own prompts; any other mode, such as BREAK, gets the
			// past-tense prompt.
			if (TimeTrackingMode == TimeTrackingMode.TIMER)
				return LocalizationStrings.WhatAreYouWorkingOn;
			else if (TimeTrackingMode == TimeTrackingMode.MANUAL)
				return LocalizationStrings.WhatHaveYouWorkedOn;

			return LocalizationStrings.WhatDidYouDo;
		}

		private void RefreshScreenshotEnabled()
		{
			// The banner is hidden when the user dismissed it for the active workspace, since
			// dismissals are stored as workspace ids. Otherwise it simply follows
			// IsScreenShotsEnabled.
			if (IsScreenShotsEnabled && CurrentUser is not null &&
				_settingsHandler.GeneralSettings.DiscardedScreenshotBanner.Contains(ActiveWorkspace?.id))
			{
				ScreenshotBannerVisible = false;
			}
			else
			{
				ScreenshotBannerVisible = IsScreenShotsEnabled;
			}

			NotifyStaticPropertyChanged(nameof(IsScreenShotsEnabled));
		}

		/// <summary>
		/// Re-raises every property computed from IsApplicationEnabled. Any new dependent must be
		/// added here.
		/// </summary>
		private void OnIsApplicationEnabledChanged()
		{
			OnPropertyChanged(nameof(AutoTrackerFeatureDisabledToolTip));
			OnPropertyChanged(nameof(AreButtonsEnabled));
			OnPropertyChanged(nameof(IsManualButtonEnabled));
			OnPropertyChanged(nameof(RegionalServerOpacityValue));
			OnPropertyChanged(nameof(TrayModeEnabled));
			OnPropertyChanged(nameof(IsManualModeTrayEnabled));
			OnPropertyChanged(nameof(IsRegionalServerEnabled));
			OnPropertyChanged(nameof(IsApplicationEnabled));
		}

		public void OnAccountSettingChanged(AccountSettingField accountSettingField)
		{
			// A time-zone change reloads the list without a loader and without awaiting it. A
			// time-format change only reformats the rendered entries. Any other field is ignored.
			switch (accountSettingField)
			{
				case AccountSettingField.TimeZone:
					_ = RefreshTimeEntriesListAsync(showLoader: false);
					break;
				case AccountSettingField.TimeFormat:
					TimeEntryHandler.UpdateEntriesTimeFormat();
					break;
			}
		}
	}
}
