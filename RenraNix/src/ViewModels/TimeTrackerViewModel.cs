/*
 * Loads and presents the time tracker's dashboard state: the user, workspaces, entities and time
 * entries. Those values come either from the local data container when offline or from the server,
 * and are then exposed through observable properties. The constructor gives every collaborating
 * handler a back-reference to this view model, stores the dependencies, subscribes to language,
 * theme, socket and local-data events, and creates a one-second clock and a one-minute connection
 * recovery timer. LoadDataAsync is the entry point for a load: it picks the offline or online path
 * and then refreshes the user-facing fields. LoadEntitiesAsync fills currencies, clients, tags,
 * capacity and projects, then sets IsLoaded and starts reminders when enabled.
 */
using Garlelio.Shared.Enums;
using Garlelio.Shared.Exceptions;
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Logger;
using Garlelio.Shared.Managers.DataManager;
using Garlelio.Shared.Model;
using Garlelio.Shared.Model.Config;
using Garlelio.Shared.Repositories.EFRepositories;
using Garlelio.Shared.Services.Interfaces;
using Garlelio.Shared.Timers;
using Garlelio.Shared.WebSockets;
using RenraNix.Controls;
using RenraNix.DispatcherWrapper;
using RenraNix.Handlers;
using RenraNix.Handlers.Interfaces;
using RenraNix.IdleDetection.Interface;
using RenraNix.Pomodoro;
using RenraNix.Reminders;
using RenraNix.ScreenshotRecording;
using RenraNix.ViewModels.Base;
using RenraNix.ViewModels.Interfaces;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Windows.Input;
using System.Windows.Media;

namespace RenraNix.ViewModels;

[SuppressMessage("Maintainability", "CA1506:Avoid excessive class coupling")]
public partial class TimeTrackerViewModel : ViewModelBase, ITimeTrackerViewModel, IDisposable, IAccountSettingsChangedListener
{
    #region Fields

    /// <summary>
    /// Static, so a single array is shared by every instance of the view model rather than held per
    /// instance.
    /// </summary>
    public static string[] Args;

    private readonly IAppUpdateHandler _appUpdateHandler;
    private readonly IAutoLoggingHandler _autoLoggingHandler;
    private readonly IAutoTrackerDataBaseHandler _autoTrackerDataBaseHandler;
    private readonly IAutoTrackerHandler _autoTrackerHandler;
    private readonly ISettingsHandler _settingsHandler;
    private readonly IBootHandler _bootHandler;
    private readonly IAppTimer _clock;
    private readonly IAppTimer _connectionRecoveryTimer;
    private readonly IDataAnalyticsHandler _dataAnalyticsHandler;
    private readonly IDataManager _dataManager;
    private readonly IDetailsWindowHandler _detailsWindowHandler;
    private readonly IHttpErrorHandler _httpErrorHandler;
    private readonly ILanguageHandler _languageHandler;
    private readonly IWorkspaceHandler _workspaceHandler;
    private readonly IScreenshotsFeature _screenshots;
    private readonly IShortcutsHandler _shortcutsHandler;
    private readonly IThemeHandler _themeHandler;
    private readonly ISocketService _socketService;
    private readonly ITokenHandler _tokenHandler;
    private readonly IUserHandler _userHandler;
    private readonly IDomainInfoHandler _domainInfoHandler;
    private readonly IPomodoroBreakEntriesHandler _pomodoroBreakEntriesHandler;
    private readonly IDbMigratorService _dbMigratorService;
    private readonly ILocalDataHandler _localDataHandler;
    private readonly IDescriptionHandler _descriptionHandler;
    private readonly IDispatcherWrapper _dispatcherWrapper;
    private readonly INetworkService _networkService;
    private readonly ITimeZoneSyncHandler _timeZoneSyncHandler;

    private ICommand _autoTrackerOpenCommand;
    private ICommand _changeWorkspaceCommand;
    private ICommand _garlelioHelpCommand;
    private ICommand _closeBannerCommand;
    private bool _continueClicked;
    private ICommand _continueCommand;
    private ICommand _continueTrayCommand;
    private int _currentTimeEntriesListPage;
    private ICommand _deleteCommand;
    private ICommand _descriptionComboBoxEnterCommand;
    private ICommand _descriptionComboBoxSelectionConfirmedCommand;
    private bool _descriptionSelectionChange;
    private bool _stoppingTimerInProgress;
    private ICommand _discardCommand;
    private ICommand _duplicateCommand;
    private bool _surveyIsInProgress;
    private bool _isLoaded;
    private bool _isManualButtonEnabled;
    private bool _hotKeyHandlingInProgress;
    private ICommand _loadMoreCommand;
    private bool _loggingOutInProgress;
    private ICommand _logOutCommand;
    private System.Windows.Thickness _mainGridMargin;
    private ICommand _modeCommand;
    private double _oldHeight;
    private ICommand _openDetailsCommand;
    private ICommand _preferencesCommand;
    private ICommand _quitCommand;
    private ICommand _refreshCommand;
    private bool _refreshInProgress;
    private bool _regionalServerPaymentVisibility;
    private ICommand _reportsCommand;
    private ICommand _screenshotRedirectCommand;
    private string _selectedWorkspaceName;
    private ICommand _startBreakCommand;
    private ICommand _startCommand;
    private bool _started;
    private bool _startOrStopTimerClicked;
    private ICommand _stopCommand;
    private ICommand _switchToBreakModeCommand;
    private ICommand _switchToLightDashboardCommand;
    private bool _unsubscribedFromManiEvents;
    private TimeTrackingMode _trackingMode;
    private ICommand _undoCommand;
    private ICommand _updateAppCommand;
    private bool _verificationEmailIsSent;
    private string _verificationEmailSent;
    private bool _verifyEmailBannerIsVisible;
    private string _verifyYourEmail;
    private List<Workspace> _workspaces;
    private ICommand _changeTimeZoneCommand;

    #endregion

    #region Native

    /// <summary>
    /// Win32 call that attaches a reason string to the given window handle, which Windows shows
    /// while that window blocks shutdown; each successful create should be paired with
    /// ShutdownBlockReasonDestroy on the same handle.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "ShutdownBlockReasonCreate")]
    public static extern bool ShutdownBlockReasonCreate(nint hWnd, [MarshalAs(UnmanagedType.LPWStr)] string pwszReason);

    /// <summary>
    /// Removes the reason registered for the handle, so shutdown is no longer presented as blocked
    /// by this window.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "ShutdownBlockReasonDestroy")]
    public static extern bool ShutdownBlockReasonDestroy(nint hWnd);

    #endregion

    #region Events

    /// <summary>
    /// Raised with an elapsed TimeSpan and an accompanying string.
    /// </summary>
    public event Action<TimeSpan, string> TimerTimeChanged;

    /// <summary>
    /// Carries the new started state as a bool.
    /// </summary>
    public event Action<bool> StartedChanged;

    /// <summary>
    /// Carries the time entry that was discarded so listeners can react to its removal.
    /// </summary>
    public event Action<TimeEntry> EntryDiscarded;

    #endregion

    #region Constructor

	/// <summary>
	/// Dependencies arrive by injection; none of them are null-checked, so a null argument fails at
	/// its first dereference in this constructor or later.
	/// </summary>
	[SuppressMessage("Minor Code Smell", "S107:Methods should not have too many parameters")]
	public TimeTrackerViewModel(
        IThemeHandler themeHandler,
        IUserHandler userHandler,
        ITokenHandler tokenHandler,
        IShortcutsHandler shortcutsHandler,
        IAppUpdateHandler appUpdateHandler,
        ICustomFieldsHandler customFieldsHandler,
        IAutoTrackerHandler autoTrackerHandler,
        ISettingsHandler settingsHandler,
        IAppUpdateRepositoryEF appUpdateRepositoryEF,
        IAutoTrackerDataBaseHandler autoTrackerDataBaseHandler,
        IDbMigratorService dbMigratorService,
        ITimeZoneSyncHandler timeZoneSyncHandler,
        ILanguageHandler languageHandler,
        IDataManager dataManager,
        ILocalDataHandler localDataHandler,
        IRedirectionHandler redirectionHandler,
        IScreenshotsFeature screenshotsFeature,
        IHttpErrorHandler errorResponseHandler,
        IBootHandler bootHandler,
        IAccountVerificationHandler accountVerificationHandler,
        IDetailsWindowHandler detailsWindowHandler,
        IPomodoroBreakEntriesHandler pomodoroBreakEntriesHandler,
        IWorkspaceHandler workspaceHandler,
        ITagsHandler tagsHandler,
        IDescriptionHandler descriptionHandler,
        ITimeEntryHandler timeEntryHandler,
        IAutoLoggingHandler autoLoggingHandler,
        IDispatcherWrapper dispatcherWrapper,
        ISocketService socketService,
        IProjectsHandler projectsHandler,
        ITasksHandler tasksHandler,
        IClientsHandler clientsHandler,
        IIdleDetector idleDetector,
        IDomainInfoHandler domainInfoHandler,
        INetworkService networkService,
        ISplitEntryHandler splitEntryHandler,
        IPomodoroFeature pomodoroFeature,
        IDataAnalyticsHandler dataAnalyticsHandler)
	{
		// Back-references are handed out first, so each handler can reach this instance as soon as
		// construction finishes; the handlers and the view model then reference each other.
		detailsWindowHandler.TimeTrackerViewModel = this;
		workspaceHandler.TimeTrackerViewModel = this;
		accountVerificationHandler.TimeTrackerViewModel = this;
		timeEntryHandler.TimeTrackerViewModel = this;
		projectsHandler.TimeTrackerViewModel = this;
		tasksHandler.TimeTrackerViewModel = this;
		tagsHandler.TimeTrackerViewModel = this;
		clientsHandler.TimeTrackerViewModel = this;
		idleDetector.TimeTrackerViewModel = this;
		pomodoroFeature.TimeTrackerViewModel = this;
		screenshotsFeature.TimeTrackerViewModel = this;
		autoLoggingHandler.TimeTrackerViewModel = this;
		splitEntryHandler.TimeTrackerViewModel = this;
		timeZoneSyncHandler.TimeTrackerViewModel = this;

		((ITimeTrackerViewModelAware)errorResponseHandler).TimeTrackerViewModel = this;

		_dispatcherWrapper = dispatcherWrapper;
		_domainInfoHandler = domainInfoHandler;
		_dbMigratorService = dbMigratorService;
		_localDataHandler = localDataHandler;
		_networkService = networkService;
		_socketService = socketService;

		// Once subscribed, the local data handler holds a reference to this instance until the
		// handler is removed again.
		_localDataHandler.EntriesFromContainerModified += EntryFromContainerModified;

		_pomodoroBreakEntriesHandler = pomodoroBreakEntriesHandler;
		_themeHandler = themeHandler;
		_descriptionHandler = descriptionHandler;
		_detailsWindowHandler = detailsWindowHandler;
		_userHandler = userHandler;
		_tokenHandler = tokenHandler;
		_bootHandler = bootHandler;
		_settingsHandler = settingsHandler;
		_autoTrackerDataBaseHandler = autoTrackerDataBaseHandler;
		_autoTrackerHandler = autoTrackerHandler;
		_shortcutsHandler = shortcutsHandler;
        CustomFieldsHandler = customFieldsHandler;
		_httpErrorHandler = errorResponseHandler;
		_dataManager = dataManager;
		_autoLoggingHandler = autoLoggingHandler;
		_languageHandler = languageHandler;
		_languageHandler.LanguageChanged += LanguageChanged;
		_workspaceHandler = workspaceHandler;
		AccountVerificationHandler = accountVerificationHandler;
		TimeEntryHandler = timeEntryHandler;
        ProjectsHandler = projectsHandler;
        TasksHandler = tasksHandler;
        TagsHandler = tagsHandler;
        ClientsHandler = clientsHandler;
        IdleDetector = idleDetector;
        PomodoroFeature = pomodoroFeature;
        RedirectionHandler = redirectionHandler;
		_appUpdateHandler = appUpdateHandler;
		_dataAnalyticsHandler = dataAnalyticsHandler;
		_screenshots = screenshotsFeature;
		_timeZoneSyncHandler = timeZoneSyncHandler;
		// Built only after _settingsHandler and _localDataHandler are assigned; moving this line
		// above those assignments would pass null fields into the service.
		ReminderService = new ReminderService(this, _settingsHandler, _localDataHandler);

		// The clock ticks every 1000 ms but is only created here; nothing in the constructor
		// starts it.
		_clock = new AppTimer(Clock_Tick, null, 1000);
		// Unlike the clock, the recovery timer is started at once and fires every 60 000 ms (one
		// minute).
		_connectionRecoveryTimer = new AppTimer(ConnectionRecoveryTimer_Tick, null, ConnectionRecoveryIntervalMs);
		_connectionRecoveryTimer.Start(ConnectionRecoveryIntervalMs);

		_themeHandler.ThemeHasChanged += ThemeChanged;
		_socketService.SocketChanged += SocketServiceOnSocketChanged;
    }

    #endregion    

    #region Properties

    /// <summary>
    /// Created once per instance so callers can await its Task until startup signals completion.
    /// </summary>
    [SuppressMessage("ReSharper", "ReplaceAutoPropertyWithComputedProperty")]
    [AllowNull]
    public TaskCompletionSource AppStartingUpTCS { get; } = new();


    /// <summary>
    /// Network change notifications that arrive within 4 seconds of each other are collapsed into a
    /// single handling.
    /// </summary>
    private readonly Debouncer _networkChangeDebouncer = new (TimeSpan.FromSeconds(4));

    private bool _completeDashboardVisible = true;

    /// <summary>
    /// Starts as an empty entry rather than null, so readers of the current entry need no null
    /// check before the first load.
    /// </summary>
    private TimeEntry _currentTimeEntry = new ();

    private bool _isApplicationEnabled = true;

    private bool _isRegionalServerEnabled = true;

    private List<PeriodEntry> _timeEntries = [];

    /// <summary>
    /// 60_000 ms equals one minute; used both as the timer period and as the first start delay.
    /// </summary>
    private const double ConnectionRecoveryIntervalMs = 60_000;

    /// <summary>
    /// CommunityToolkit generates a DisplayTime property with change notification from this field;
    /// the initial text is a zero span in FULL format with ":" separators.
    /// </summary>
    [ObservableProperty] private string _displayTime = DateTimeUtil.FormatTimeSpan(TimeSpan.Zero, Garlelio.Shared.Model.DurationFormat.FULL, NumberFormat, ":", "", "", "");

    /// <summary>
    /// Field initializers can only reference static members, so DurationFormat and NumberFormat
    /// here must be static; unlike DisplayTime, this uses DurationFormat instead of the fixed FULL
    /// format.
    /// </summary>
    [ObservableProperty] private string _manualModeDurationTime = DateTimeUtil.FormatTimeSpan(TimeSpan.Zero, DurationFormat, NumberFormat, ":", "", "", "");

    [ObservableProperty] private List<TimeEntrySearchResult> _searchEntries = [];

	[ObservableProperty] private System.Windows.Controls.Orientation _timerModeToggleStackOrientation = System.Windows.Controls.Orientation.Vertical;

    [ObservableProperty] private bool _appStartingUp = true;

    [ObservableProperty] private string _detailsText;

    [ObservableProperty] private bool _emptyVisible;

    [ObservableProperty] private string _loadMoreButtonText;

    [ObservableProperty] private bool _loadMoreVisible;

    [ObservableProperty] private BannerType _newAppVersionAvailableBannerType;

    [ObservableProperty] private SolidColorBrush _projectColor;

    [ObservableProperty] private string _regionalServerBanner;

    [ObservableProperty] private bool _screenshotBannerVisible;

    [ObservableProperty] private string _sendingATEntriesProgressText;

    [ObservableProperty] private bool _showNewAppVersionAvailableBanner;

    [ObservableProperty] private bool _showSendingATEntriesBanner;

    [ObservableProperty] private System.Windows.Style _timerControlsBorderStyle;

    [ObservableProperty] private bool _trackerActive;

    private string _userEmail;

    [ObservableProperty] private string _userNameSurname;

    [ObservableProperty] private UserWorkCapacity _userWorkCapacity;

    [ObservableProperty] private bool _wSChangeErrorVisible;

    [ObservableProperty] private bool _timeZoneMismatchErrorVisible;

    /// <summary>
    /// Plain auto-properties: setting these flags raises no change notification.
    /// </summary>
    public bool IsAccountNotVerifiedError { get; set; }
    public bool IsWorkspaceLockedError { get; set; }
    public bool IsTooManyRequestsError { get; set; }

    public UserMembership UserMembership { get; set; }

    /// <summary>
    /// Reads true only while both the stored flag and CompleteDashboardVisible are true, so the
    /// flag is hidden whenever the complete dashboard is not shown.
    /// </summary>
    public bool VerificationEmailIsSent
    {
        get => _verificationEmailIsSent && CompleteDashboardVisible;
        set
        {
            // Unchanged values return early; any real change, including a change back to false,
            // starts the verification waiting timer before the new value is stored and announced.
            if (value == _verificationEmailIsSent)
                return;

            AccountVerificationHandler.StartVerificationWaitingTimeTimer();
            _verificationEmailIsSent = value;
            OnPropertyChanged(nameof(VerificationEmailIsSent));
        }
    }

    /// <summary>
    /// Raises a change notification only when the text actually differs.
    /// </summary>
    public string VerificationEmailSent
    {
        get => _verificationEmailSent;
        set
        {
            if (value == _verificationEmailSent)
                return;

            _verificationEmailSent = value;
            OnPropertyChanged(nameof(VerificationEmailSent));
        }
    }

	#endregion

    #region Methods

    /// <summary>
    /// Currencies come from the container when offline; online they are fetched for the active
    /// workspace id, which is passed as null if there is no active workspace.
    /// </summary>
    public async Task LoadEntitiesAsync()
    {
        Currencies = IsOffline
            ? _localDataHandler.DataContainer.Currencies
            : await _userHandler.GetCurrencies(ActiveWorkspace?.id, CreateDefaultApiConfigData(null, null, true, null, null)).ConfigureAwait(false);

        // The three loads run concurrently; if any of them faults, WhenAll rethrows, so projects,
        // IsLoaded and the reminder start are all skipped.
        await Task.WhenAll(
            ClientsHandler.LoadClientsAsync(false),
            TagsHandler.LoadTagsAsync(),
            LoadUserCapacityAsync()).ConfigureAwait(false);

        // Projects load only after clients, tags and capacity finish, keeping this step in
        // sequence after them.
        await ProjectsHandler.LoadInitialProjectsAsync(false).ConfigureAwait(false);

        // Only the online path writes fetched data back into the container; offline, the container
        // is already the source.
        if (!IsOffline)
            PopulateAndUpdateDataContainer();

        // ConfigureAwait(false) above means this and later steps may run on a thread-pool thread
        // rather than the UI thread.
        IsLoaded = true;

        if (_settingsHandler.TimeTrackingSettings.IsReminderOn)
            ReminderService.StartReminderTimer();

        // One-shot flag: once seen it is cleared and saved, so a later load will not see it again.
        if (_settingsHandler.TimeTrackingSettings.ShutDownReminderServiceForUpdate)
        {
            _settingsHandler.TimeTrackingSettings.ShutDownReminderServiceForUpdate = false;
            _settingsHandler.UpdateTimeTrackingSettings();
        }
    }

    /// <summary>
    /// DataContainer is dereferenced directly, so it must be non-null here; only DataContainer.Data
    /// is treated as optional.
    /// </summary>
    public async Task AssignDataFromLocalDataBaseAsync()
    {
        CurrentUser = _localDataHandler.DataContainer.User;
        Permissions = _localDataHandler.DataContainer.Permissions;
        Workspaces = _localDataHandler.DataContainer.Workspaces;
        Roles = _localDataHandler.DataContainer.Roles;
        ClientsHandler.Clients = _localDataHandler.DataContainer.Clients;
        ProjectsHandler.Projects = _localDataHandler.DataContainer.Projects;
        TagsHandler.Tags = _localDataHandler.DataContainer.Tags;
        CustomFieldsHandler.WorkspaceCustomFields = _localDataHandler.DataContainer.CustomFields;
        UserWorkCapacity = _localDataHandler.DataContainer.UserWorkCapacity;

        // Runs after every collection has been copied from the container, so workspace setup sees
        // the local values.
        await SetupActiveWorkspaceAsync(true).ConfigureAwait(false);

        // Sorting is skipped silently when Data is null.
        _localDataHandler.DataContainer.Data?.SortTimeEntriesByStartTime();

        // Entries with errors are loaded for the current user and active workspace ids, with null
        // passed for either one that is missing.
        TimeEntryHandler.LoadEntriesWithErrors(CurrentUser?.id, ActiveWorkspace?.id);
        IsLoaded = true;
    }

    public async Task CheckIfUserHasEverBeenOnPaidPlanAsync()
    {
        // Awaited without ConfigureAwait, so the assignment resumes on the captured context.
        HasUserEverBeenOnPaidPlan = await _userHandler.WasRegionalEverAllowed(ActiveWorkspace?.id, CreateDefaultApiConfigData(_httpErrorHandler, null, true, null, null));
    }

    /// <summary>
    /// ??= reuses an existing auto tracker view model, but StartTracking is called on every call.
    /// </summary>
    public void CreateAndStartAutoTracker()
    {
        AtViewModel ??= new AutoTrackerViewModel(this, _settingsHandler, _dispatcherWrapper, _autoTrackerDataBaseHandler, _autoTrackerHandler, _autoLoggingHandler, _detailsWindowHandler, _dataAnalyticsHandler);
        AtViewModel.StartTracking();
    }

    /// <summary>
    /// Subscribes before Init so the first status change is observed; every call adds another
    /// subscription to the same event.
    /// </summary>
    public void InitAppUpdateHandler()
    {
        _appUpdateHandler.PendingUpdateStatusChanged += newPendingUpdateStatus =>
        {
            ShowNewAppVersionAvailableBanner = newPendingUpdateStatus.ShouldShowNewVersionAvailableBanner();
            NewAppVersionAvailableBannerType = AppUpdateHandler.GetBannerType(newPendingUpdateStatus);
        };
        _appUpdateHandler.Init();
    }

    /// <summary>
    /// finally guarantees TryScheduleAutoLoggingTimers runs whether tracking is disabled, started,
    /// or fails with an exception.
    /// </summary>
    public void InitializeAutoTracker(bool startAutoTracker)
    {
        try
        {
            if (!startAutoTracker)
            {
                TrackerActive = false;
                return;
            }

            CreateAndStartAutoTracker();
        }
        finally
        {
            _autoLoggingHandler.TryScheduleAutoLoggingTimers();
        }
    }

    /// <summary>
    /// The property patterns treat a null config like one with every flag false: no wait cursor, no
    /// offline sync, and no logout on failure.
    /// </summary>
    public async Task LoadDataAsync(LoadDataConfig config)
    {
        try
        {
            // The cursor change is queued through the dispatcher and not awaited, so loading
            // continues while the cursor switch is still pending.
            if (config is { ShowBusyIndicator: true })
                _dispatcherWrapper.InvokeAsync(System.Windows.Application.Current, () => Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait, null);

            // Paging restarts from the first page on each load.
            _currentTimeEntriesListPage = 0;

            // Offline without a stored user id, nothing is assigned and only a warning is logged;
            // the method still continues to the UI refresh below.
            if (IsOffline)
            {
                if (!string.IsNullOrEmpty(_localDataHandler.DataContainer?.User?.id))
                    await AssignDataFromLocalDataBaseAsync();
                else
                    GarlelioLogger.AddWarning("LoadDataAsync has an inappropriate state where IsOffline is set to true and user cannot be found in the local storage!");
            }
            else
            {
                await AssignDataFromServerAsync(config is { SyncOfflineEntries: true });
            }

            // CurrentUser and ActiveWorkspace may be null, which leaves these display fields null.
            UserNameSurname = CurrentUser?.name;
            SelectedWorkspaceName = ActiveWorkspace?.ToString();
            UserEmail = CurrentUser?.email;
            // These properties have no backing field set here, so change notifications are raised
            // for them by hand after the user is replaced.
            OnPropertyChanged(nameof(ProfilePicture));
            OnPropertyChanged(nameof(UserInitials));
            OnPropertyChanged(nameof(HasProfilePicture));

            CheckIfBreakFeatureIsEnabled();
            CheckRegions();

            // Load-more visibility is only recalculated when there is entry data in the container.
            if (_localDataHandler.DataContainer?.Data != null)
                SetLoadMoreVisible();

            UpdateDataManager(false);
        }
        catch (Exception ex)
        {
            // HttpWrapperException is rethrown without being logged here; any other exception is
            // logged first. Example: with a null config, a non-HTTP failure is logged and
            // rethrown; with LogoutOnException set, the user is logged out and the exception is
            // swallowed.
            if (ex is not HttpWrapperException)
            {
                GarlelioLogger.AddError(ex, null);
                if (config is { LogoutOnException: true })
                {
                    await LogoutUserAsync(null, nameof(LoadDataAsync));
                    return;
                }
            }

            throw;
        }
        finally
        {
            // The finally block runs after the logout return too, so the description watermark,
            // the time-zone mismatch visibility and the cursor reset are refreshed on every exit
            // path.
            OnPropertyChanged(nameof(DescriptionWatermark));
            RefreshTimeZoneMismatchErrorVisibility();

            if (config is { ShowBusyIndicator: true })
                _dispatcherWrapper.InvokeAsync(System.Windows.Application.Current, () => Mouse.OverrideCursor = null, null);
        }
    }

    #endregion
}
