/*
 * Declares the main tracker view model. It covers the current entry and timer, the loaded entries
 * and reference data, and the offline, error and verification state. It also declares the
 * operations that start, stop, continue, delete, duplicate, discard and search entries. Three
 * events tell listeners about timer time changes, started state changes and discarded entries.
 * Handlers for clients, projects, tags, tasks, custom fields and time entries are exposed as
 * read-only properties. The interface joins the IViewModelBase lifecycle with IDisposable, so
 * whoever owns an instance is expected to dispose it.
 */
using Garlelio.Shared.Enums;
using Garlelio.Shared.Model;
using Garlelio.Shared.Model.Config;
using Garlelio.Shared.Services.Interfaces;
using RenraNix.Handlers.Interfaces;
using RenraNix.IdleDetection.Interface;
using RenraNix.Pomodoro;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace RenraNix.ViewModels.Interfaces
{
	public interface ITimeTrackerViewModel : IViewModelBase, IDisposable
	{
		/// <summary>
		/// Carries a TimeSpan together with a string, so subscribers receive the new time in both
		/// forms.
		/// </summary>
		event Action<TimeSpan, string> TimerTimeChanged;
		event Action<bool> StartedChanged;
		event Action<TimeEntry> EntryDiscarded;

		IAccountVerificationHandler AccountVerificationHandler { get; }

		AutoTrackerViewModel AtViewModel { get; set; }

		IClientsHandler ClientsHandler { get; }

		TimeSpan ClockTickSpan { get; }

		TimeEntry CurrentTimeEntry { get; set; }

		ICustomFieldsHandler CustomFieldsHandler { get; }

		string DescriptionWatermark { get; }

		IDurationTimePickerHandler DurationTimePickerHandler { get; set; }

		StackPanel EntriesStackPanel { get; set; }

		Action ExitApplication { get; set; }

		IIdleDetector IdleDetector { get; }

		bool IsAccountNotVerifiedError { get; set; }
		bool IsWorkspaceLockedError { get; set; }
		bool IsTooManyRequestsError { get; set; }

		bool IsApplicationEnabled { get; set; }

		bool IsLoaded { get; }
		bool AppStartingUp { get; set; }

		bool IsManualButtonEnabled { get; }

		bool IsManualModeOn { get; }

		bool IsOffline { get; }

		bool IsRegionalServerEnabled { get; set; }

		bool IsStarted { get; }

		/// <summary>
		/// Exposes a TaskCompletionSource rather than a plain Task, so code holding the interface
		/// can both await startup and complete it.
		/// </summary>
		TaskCompletionSource AppStartingUpTCS { get; }

		Thickness MainGridMargin { get; set; }

		string ManualModeDurationTime { get; set; }

		string NoProjectGroupingLabelText { get; }

		string NoProjectLabelText { get; }

		IPomodoroFeature PomodoroFeature { get; }

		IProjectsHandler ProjectsHandler { get; }

		IReminderService ReminderService { get; }

		/// <summary>
		/// Search results use their own TimeEntrySearchResult type, separate from the PeriodEntry
		/// list in TimeEntries.
		/// </summary>
		List<TimeEntrySearchResult> SearchEntries { get; }

		List<Currency> Currencies { get; }

		string SelectedWorkspaceName { get; set; }

		ITagsHandler TagsHandler { get; }

		ITasksHandler TasksHandler { get; }

		List<PeriodEntry> TimeEntries { get; }

		string TimeEntryDescription { get; }

		ITimeEntryHandler TimeEntryHandler { get; }

		TimeTrackingMode TimeTrackingMode { get; }

		bool VerificationEmailIsSent { get; set; }

		bool VerifyEmailBannerIsVisible { get; set; }

		string VerificationEmailSent { get; set; }

		string VerifyYourEmail { get; set; }

		List<Workspace> Workspaces { get; }

		UserMembership UserMembership { get; }

		bool WSChangeErrorVisible { get; set; }

		Task AddTimeEntryWithEnterAsync();

		Task LoadEntitiesAsync();

		Task AssignDataFromLocalDataBaseAsync();

		/// <summary>
		/// syncOfflineEntries defaults to false, so a bare call does not ask for offline entries to
		/// be synced.
		/// </summary>
		Task AssignDataFromServerAsync(bool syncOfflineEntries = false);

		/// <summary>
		/// stopRunningEntryFirst defaults to true.
		/// </summary>
		Task ContinueTimeEntryAsync(string timeEntryId, bool stopRunningEntryFirst = true);

		void CreateAndStartAutoTracker();

		/// <summary>
		/// entryIds is typed as object, so the interface does not fix whether one id or several are
		/// passed. The Window becomes the owner of the confirmation modal.
		/// </summary>
		Task<bool> DeleteAsync(object entryIds, Window ownerForConfirmModal);

		Task DiscardAsync(Window discardModalOwner, string discardMessage);

		/// <summary>
		/// Like DeleteAsync, it takes the id as object and a Window to own the confirmation modal,
		/// but it returns no result.
		/// </summary>
		Task DuplicateAsync(object entryId, Window ownerForConfirmModal);

		Task LoadDataAsync(LoadDataConfig config);

		/// <summary>
		/// CallerMemberName fills callerMember with the calling member's name when the argument is
		/// left out. infoModalData is optional and defaults to null.
		/// </summary>
		Task LogoutUserAsync(BaseModalData infoModalData = null, [CallerMemberName] string callerMember = null);

		Task RefreshAllAsync(LoadDataConfig config);

		/// <summary>
		/// Both flags default to true.
		/// </summary>
		Task RefreshTimeEntriesListAsync(bool closeOpenedWindows = true, bool showLoader = true);

		void RenderEntries();

		void ResetTimeEntryValues();

		void SaveSettings();

		Task SearchForTimeEntriesAsync(string searchText);

		/// <summary>
		/// setStrategy defaults to OfflineSetStrategy.REFRESH_ALL_IF_ONLINE and startBusyIndicator to true, so a
		/// call with only isOffline uses both defaults.
		/// </summary>
		Task SetIsOfflineAsync(bool isOffline, bool startBusyIndicator = true, OfflineSetStrategy setStrategy = OfflineSetStrategy.REFRESH_ALL_IF_ONLINE);

		void SetProjectColorFromEntry(TimeEntry timeEntry);

		void ClearCurrentTimeEntryAndStopTimer();

		/// <summary>
		/// syncWithServer defaults to false and setCachedDescription to true.
		/// </summary>
		void SetTrackingMode(TimeTrackingMode trackingMode, bool syncWithServer = false, bool setCachedDescription = true);

		Task StartGarlelioAppAsync();

		/// <summary>
		/// Unlike StopTimerAsync, it reports a bool back to the caller.
		/// </summary>
		Task<bool> StartTimerAsync(StartTimerConfig config);

		Task StopTimerAsync(StopTimerConfig config);

		/// <summary>
		/// renderEntries defaults to true, so callers must pass false to skip rendering.
		/// </summary>
		void UpdateDataManager(bool renderEntries = true);

		void UpdateDetailsForEntry(TimeEntry timeEntry);

		Task ValidateExistingTokensAsync();

		Task<bool> TryUpdateDescriptionAsync();

		/// <summary>
		/// checkIfStarted defaults to true.
		/// </summary>
		Task FetchActiveEntryFromServerAndStartItAsync(bool checkIfStarted = true);

		Task InitializeSocketAsync();

		void RefreshTimeZoneMismatchErrorVisibility();
	}
}
