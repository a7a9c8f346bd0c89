/*
 * Backs the preferences window: it loads general, time-tracking, auto-tracker and account values
 * from the settings handler and the current user into observable properties, then writes later
 * edits back and applies their side effects (shortcuts, theme, language, reminders, pomodoro,
 * auto-logging, default project and task, time zone). The flag _loadingPreferencesInProgress is
 * true from construction until InitializeAsync finishes; while it is set, handlers routed through
 * OnSomePropertyChanged do nothing and the server-update and broadcast helpers return early, so
 * loading does not echo values back. Local settings are saved through the settings handler.
 * Account settings (time zone, date format, day start, time format) are sent to the server and
 * announced to every open window. Closing the window unsubscribes from project events, saves all
 * settings and restores the shortcuts that loading disabled.
 */
using Garlelio.Shared.Enums;
using Garlelio.Shared.EventArguments;
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Logger;
using Garlelio.Shared.Model;
using Garlelio.Shared.Model.Setting;
using Garlelio.Shared.Services.Interfaces;
using RenraNix.Commands;
using RenraNix.Controls;
using RenraNix.DispatcherWrapper;
using RenraNix.Extensions;
using RenraNix.Handlers;
using RenraNix.Handlers.Interfaces;
using RenraNix.Helpers;
using RenraNix.Localization;
using RenraNix.Pomodoro;
using RenraNix.View;
using RenraNix.ViewModels.Base;
using RenraNix.ViewModels.Interfaces;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NodaTime;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace RenraNix.ViewModels;

public partial class PreferencesViewModel : ViewModelBase, IThemeAware, ILanguageAware
{
    private readonly IThemeHandler _themeHandler;
    private readonly IProjectsHandler _projectsHandler;
    private readonly ITasksHandler _tasksHandler;
    private readonly ILocalDataHandler _localDataHandler;
    private readonly IPomodoroFeature _pomodoroFeature;
    private readonly IAutoLoggingHandler _autoLoggingHandler;
    private readonly ISettingsHandler _settingsHandler;
    private readonly IReminderService _reminderService;
    private readonly IUserHandler _userHandler;
    private readonly ITimeZoneSyncHandler _timeZoneSyncHandler;
    private readonly IRedirectionHandler _redirectionHandler;
    private readonly IDispatcherWrapper _dispatcherWrapper;
    /// <summary>
    /// Starts true so that the property assignments made while InitializeAsync loads values do not
    /// trigger persistence, server calls or side effects; InitializeAsync clears it in its finally
    /// block, so handlers become live even if loading threw.
    /// </summary>
    private bool _loadingPreferencesInProgress = true;
    /// <summary>
    /// Backing list for the default-task combo box. RefreshTasksListAsync replaces it directly,
    /// without going through the Tasks setter.
    /// </summary>
    private ObservableCollection<GarlelioTask> _tasks;
    private GarlelioTask _selectedDefaultTask;


    /// <summary>
    /// Only stores dependencies; no settings are read here. All loading happens in InitializeAsync,
    /// which must run before the bound properties hold meaningful values.
    /// </summary>
    public PreferencesViewModel(TimeTrackerViewModel timeTrackerViewModel, IThemeHandler themeHandler, IShortcutsHandler shortcutsHandler, IProjectsHandler projectsHandler, ITasksHandler tasksHandler,
        ILocalDataHandler localDataHandler, ILanguageHandler languageHandler, IPomodoroFeature pomodoroFeature, IAutoLoggingHandler autoLoggingHandler, ISettingsHandler settingsHandler, IReminderService reminderService,
        IUserHandler userHandler, ITimeZoneSyncHandler timeZoneSyncHandler, IRedirectionHandler redirectionHandler, IDispatcherWrapper dispatcherWrapper)
    {
        _themeHandler = themeHandler;
        _projectsHandler = projectsHandler;
        _tasksHandler = tasksHandler;
        _localDataHandler = localDataHandler;
        _pomodoroFeature = pomodoroFeature;
        _autoLoggingHandler = autoLoggingHandler;
        _settingsHandler = settingsHandler;
        _reminderService = reminderService;
        _userHandler = userHandler;
        _timeZoneSyncHandler = timeZoneSyncHandler;
        _redirectionHandler = redirectionHandler;
        _dispatcherWrapper = dispatcherWrapper;
        LanguageHandler = languageHandler;
        ShortcutsHandler = shortcutsHandler;
        TimeTrackerViewModel = timeTrackerViewModel;
    }

    public Func<string, Task<IEnumerable<object>>> ProjectsSearch => SearchProjectsAsync;
    public ILanguageHandler LanguageHandler { get; }
    public IShortcutsHandler ShortcutsHandler { get; }
    public TimeTrackerViewModel TimeTrackerViewModel { get; }

    /// <summary>
    /// Builds a new three-item list on every read, so the entries follow the current localization
    /// after a language change. The order matters: LoadSelectedTheme picks index 0 for system
    /// default, 1 for light and 2 for dark. SetCount sizes the list to 3 so the span can be filled
    /// by index.
    /// </summary>
    public List<string> Themes
    {
        get
        {
            var count = 3;
            List<string> list = new(count);
            CollectionsMarshal.SetCount(list, count);
            Span<string> themes = CollectionsMarshal.AsSpan(list);

            themes[0] = LocalizationStrings.SystemDefaultTheme;
            themes[1] = LocalizationStrings.LightTheme;
            themes[2] = LocalizationStrings.DarkTheme;
            return list;
        }
    }


    /// <summary>
    /// Recomputed from SpecificDefaultProject on each read. Callers raise PropertyChanged for it
    /// after the project changes (OnUseSpecificProjectChanged, OnSpecificDefaultProjectChanged) and
    /// after a theme change (ThemeChanged), since the brush may depend on either.
    /// </summary>
    public SolidColorBrush ProjectColorForeground
    {
        get
        {
            return ProjectsHandler.GetProjectColor(SpecificDefaultProject);
        }
    }

    public string TaskWatermark => (string.Format(LocalizationStrings.AddEntity, TaskCustomLabel)).FirstLetterToUpper();

    public ObservableCollection<GarlelioTask> Tasks
    {
        get => _tasks;
        // The reference check stops a repeat assignment from starting another refresh.
        // RefreshTasksListAsync is not awaited: it replaces _tasks with a new collection and
        // raises Tasks itself once the handler returns. Resetting SelectedDefaultTask to null lets
        // its setter pick the empty placeholder at Tasks[0], when there is one.
        set
        {
            if (_tasks == value)
            {
                return;
            }

            _tasks = value;
            _ = RefreshTasksListAsync();

            SelectedDefaultTask = null;
        }
    }

    public GarlelioTask SelectedDefaultTask
    {
        get => _selectedDefaultTask;
        // A null selection is redirected to the placeholder "no task" item when the list starts
        // with one. The combo box then shows that item instead of a blank. After loading, the
        // placeholder or null is saved as an empty DefaultTask id and any real task as its id. For
        // example, choosing a task with id "t1" stores "t1" and updates the local workspace
        // settings at once.
        set
        {
            if (value == null && Tasks != null && Tasks.Count > 0 && Tasks[0].IsEmptyElement())
            {
                value = Tasks[0];
            }

            if (_selectedDefaultTask == value)
            {
                return;
            }

            _selectedDefaultTask = value;
            OnPropertyChanged(nameof(SelectedDefaultTask));

            if (!_loadingPreferencesInProgress)
            {
                _settingsHandler.LocalWorkspaceSettings.DefaultTask = value == null || value.IsEmptyElement() ? string.Empty : value.id;
                _settingsHandler.UpdateLocalWorkspaceSettings();
            }
        }
    }

    private bool _updatingUserSettingsInProgress;
    public bool UpdatingUserSettingsInProgress
    {
        get => _updatingUserSettingsInProgress;
        // Set while a user-settings PUT or a time-zone sync is running. UpdateUserSettingsAsync
        // and the SelectedZone setter check it, so only one such request runs at a time.
        set => SetProperty(ref _updatingUserSettingsInProgress, value);
    }

    private bool _updateNumberBoxDisplayTrigger;
    public bool UpdateNumberBoxDisplayTrigger
    {
        get => _updateNumberBoxDisplayTrigger;
        // The value itself means nothing. Use24Hour flips it after a time-format change so that
        // bindings watching it refresh the number-box display.
        set => SetProperty(ref _updateNumberBoxDisplayTrigger, value);
    }

    [ObservableProperty]
    private bool _hideShowGarlelioShortcutEnabled;

    /// <summary>
    /// Turning the toggle off removes the current shortcut from the handler's temporary list and
    /// replaces it with an empty-text model. That assignment runs
    /// OnHideShowGarlelioShortcutChanged, which stores the empty text as the saved shortcut.
    /// </summary>
    partial void OnHideShowGarlelioShortcutEnabledChanged(bool value)
    {
        OnSomePropertyChanged(() =>
        {
            _settingsHandler.GeneralSettings.IsHideShowShortcutChecked = value;
            if (!value)
            {
                ShortcutsHandler?.RemoveFromTempList(HideShowGarlelioShortcut);
                HideShowGarlelioShortcut = new ShortcutModel(Shortcuts.SHOW_HIDE_APP, string.Empty);
            }
        });
    }

    [ObservableProperty]
    private ShortcutModel _hideShowGarlelioShortcut;

    partial void OnHideShowGarlelioShortcutChanged(ShortcutModel value)
    {
        OnSomePropertyChanged(() =>
        {
            // A null model stores a null shortcut text.
            _settingsHandler.GeneralSettings.ShowHideAppShortcut = value?.Text;
        });
    }

    [ObservableProperty]
    private bool _startStopTimerShortcutEnabled;

    /// <summary>
    /// Mirrors the show/hide handler: disabling drops the recorded shortcut from the temporary list
    /// and clears its saved text through the StartStopTimerShortcut change handler.
    /// </summary>
    partial void OnStartStopTimerShortcutEnabledChanged(bool value)
    {
        OnSomePropertyChanged(() =>
        {
            _settingsHandler.GeneralSettings.IsStartStopGarlelioShortcutChecked = value;
            if (!value)
            {
                ShortcutsHandler?.RemoveFromTempList(StartStopTimerShortcut);
                StartStopTimerShortcut = new ShortcutModel(Shortcuts.START_STOP_TIMER, string.Empty);
            }
        });
    }

    [ObservableProperty]
    private ShortcutModel _startStopTimerShortcut;

    partial void OnStartStopTimerShortcutChanged(ShortcutModel value)
    {
        OnSomePropertyChanged(() =>
        {
            _settingsHandler.GeneralSettings.StartStopTimerShortcut = value?.Text;
        });
    }

    [ObservableProperty]
    private bool _keepGarlelioOnTop;

    partial void OnKeepGarlelioOnTopChanged(bool value)
    {
        OnSomePropertyChanged(() =>
        {
            // Both the stored setting and the live tracker view model are updated, so the
            // window-on-top state changes immediately rather than on the next start.
            _settingsHandler.GeneralSettings.AlwaysOnTop = value;
            TimeTrackerViewModel.AlwaysOnTop = value;
        });
    }

    [ObservableProperty]
    private bool _startAppWhenPCStarts;
    partial void OnStartAppWhenPCStartsChanged(bool value)
    {
        OnSomePropertyChanged(() =>
        {
            _settingsHandler.GeneralSettings.StartGarlelioWhenPCStarts = value;
            // RefreshStartupApps receives both the general and the time-tracking settings.
            // OnRemindersActiveChanged calls it as well, so both toggles feed the same startup
            // registration.
            Accessories.RefreshStartupApps(_settingsHandler.GeneralSettings, _settingsHandler.TimeTrackingSettings);
        });
    }

    [ObservableProperty]
    private bool _offline;
    partial void OnOfflineChanged(bool value)
    {
        // Unlike most handlers, this one saves all settings at once before switching the tracker's
        // offline state. SetIsOfflineAsync is started without being awaited, so the handler
        // returns before the switch completes.
        OnSomePropertyChanged(() =>
        {
            _settingsHandler.GeneralSettings.ForceOffline = value;
            SaveSettings();

            TimeTrackerViewModel.SetIsOfflineAsync(isOffline: value);
        });
    }

    [ObservableProperty]
    private string _selectedTheme;

    partial void OnSelectedThemeChanged(string value)
    {
        // HasThemeChanged always yields the key to store ("Dark", "Light" or "Default"), so the
        // choice is saved even when the applied theme stays the same. HandleTheme runs only when
        // the displayed theme actually differs. Example: choosing the system default on a light
        // system while light is shown stores "Default" and skips HandleTheme.
        OnSomePropertyChanged(() =>
        {
            var hasThemeChanged = HasThemeChanged(out var chosenTheme);
            _settingsHandler.GeneralSettings.ChosenTheme = chosenTheme;
            if (!hasThemeChanged)
            {
                return;
            }

            _themeHandler.HandleTheme();
        });
    }

    [ObservableProperty]
    private string _selectedLanguage;

    partial void OnSelectedLanguageChanged(string value)
    {
        OnSomePropertyChanged(() =>
        {
            // The combo box holds display names; GetLanguageByName turns the name back into the
            // language value that is stored and applied.
            var selectedLanguage = LanguageHandler.GetLanguageByName(value);
            _settingsHandler.GeneralSettings.Language = selectedLanguage;
            // Offline, only the local language is switched. Online, the language is switched first,
            // then workspaces are reloaded and the language is applied again so that names loaded
            // from the server pick it up.
            if (_isOffline)
            {
                LanguageHandler.ChangeLanguage(selectedLanguage);
            }
            else
            {
                LanguageHandler.ChangeLanguage(selectedLanguage);
                // The reload is queued on the application dispatcher and not awaited, so this
                // handler returns before the workspaces are reloaded.
                _ = _dispatcherWrapper.InvokeAsync(Application.Current, async () =>
                {
                    await TimeTrackerViewModel.LoadWorkspacesAsync();
                    // Clients are reattached to projects after the reload, so that the refreshed
                    // project list refers to the freshly loaded clients.
                    _projectsHandler.SetValidClientsToProjects(TimeTrackerViewModel.ClientsHandler.Clients, TimeTrackerViewModel);
                    LanguageHandler.ChangeLanguage(selectedLanguage);
                });
            }
        });
    }

    [ObservableProperty]
    private ListCollectionView _projectsListCollectionView;

    [ObservableProperty]
    private bool _startTimerWhenAppStarts;

    partial void OnStartTimerWhenAppStartsChanged(bool value)
    {
        OnSomePropertyChanged(() =>
        {
            _settingsHandler.TimeTrackingSettings.StartTimerWhenAppStarts = value;
        });
    }

    [ObservableProperty]
    private bool _stopTimerIfScreenLocks;

    partial void OnStopTimerIfScreenLocksChanged(bool value)
    {
        OnSomePropertyChanged(() =>
        {
            _settingsHandler.TimeTrackingSettings.AutoStopTimerLock = value;
        });
    }

    [ObservableProperty]
    private bool _stopTimerIfPCSleep;

    partial void OnStopTimerIfPCSleepChanged(bool value)
    {
        OnSomePropertyChanged(() =>
        {
            _settingsHandler.TimeTrackingSettings.AutoStopTimerSleep = value;
        });
    }

    [ObservableProperty]
    private bool _stopTimerIfPCShutsDown;
    partial void OnStopTimerIfPCShutsDownChanged(bool value)
    {
        OnSomePropertyChanged(() =>
        {
            _settingsHandler.TimeTrackingSettings.AutoStopTimerShutDown = value;
            // With the timer running and the option on, a shutdown-block reason carrying this
            // message is registered for the main window handle. In every other case, including
            // turning the option off while running, any such reason is destroyed. Both sides of &
            // are evaluated, and value == true is just value.
            if (TimeTrackerViewModel.IsStarted & value == true)
            {
                TimeTrackerViewModel.ShutdownBlockReasonCreate(App.MainWindowHandle, "Stopping the timer and syncing your data. Please wait...");
            }
            else
            {
                TimeTrackerViewModel.ShutdownBlockReasonDestroy(App.MainWindowHandle);
            }
        });
    }

    [ObservableProperty]
    private bool _defaultTaskComboBoxVisible;

    [ObservableProperty]
    private bool _remindersActive;

    partial void OnRemindersActiveChanged(bool value)
    {
        OnSomePropertyChanged(() =>
        {
            _settingsHandler.TimeTrackingSettings.IsReminderOn = value;
            // The reminder timer follows the saved flag: on starts or restarts it with the current
            // interval, off stops it.
            if (_settingsHandler.TimeTrackingSettings.IsReminderOn)
            {
                StartOrRestartReminders();
            }
            else
            {
                _reminderService.StopReminderTimer();
            }

            Accessories.RefreshStartupApps(_settingsHandler.GeneralSettings, _settingsHandler.TimeTrackingSettings);
        });
    }

    [ObservableProperty]
    private int _remindersInterval;

    partial void OnRemindersIntervalChanged(int value)
    {
        OnSomePropertyChanged(() =>
        {
            _settingsHandler.TimeTrackingSettings.RemindMeEveryXMinutes = value;
            // Interval edits affect a timer only when reminders are on. Otherwise the new value is
            // simply stored and used the next time reminders are started.
            if (_settingsHandler.TimeTrackingSettings.IsReminderOn)
            {
                StartOrRestartReminders();
            }
        });
    }

    [ObservableProperty]
    private DayOfWeek _weekStartDay;

    [ObservableProperty]
    private DateTime _remindersStartAt;

    /// <summary>
    /// The start is saved first, then the start/stop validity flag is recomputed so the view can
    /// show the warning right away.
    /// </summary>
    partial void OnRemindersStartAtChanged(DateTime value)
    {
        OnSomePropertyChanged(() =>
        {
            _settingsHandler.TimeTrackingSettings.StartRemindingMeAt = value;
            CheckIfRemindersStartGreaterThanRemindersStop();
        });
    }

    [ObservableProperty]
    private DateTime _remindersStopAt;

    partial void OnRemindersStopAtChanged(DateTime value)
    {
        OnSomePropertyChanged(() =>
        {
            _settingsHandler.TimeTrackingSettings.StopRemindingMeAt = value;
            CheckIfRemindersStartGreaterThanRemindersStop();
        });
    }

    [ObservableProperty]
    private bool _remindersStartGreaterThanStop;

    [ObservableProperty]
    private bool _remindOnMonday;

    partial void OnRemindOnMondayChanged(bool value)
    {
        OnSomePropertyChanged(() =>
        {
            _settingsHandler.TimeTrackingSettings.RemindMeOnMonday = value;
        });
    }

    [ObservableProperty]
    private bool _remindOnTuesday;

    partial void OnRemindOnTuesdayChanged(bool value)
    {
        OnSomePropertyChanged(() =>
        {
            _settingsHandler.TimeTrackingSettings.RemindMeOnTuesday = value;
        });
    }

    [ObservableProperty]
    private bool _remindOnWednesday;

    partial void OnRemindOnWednesdayChanged(bool value)
    {
        OnSomePropertyChanged(() =>
        {
            _settingsHandler.TimeTrackingSettings.RemindMeOnWednesday = value;
        });
    }

    [ObservableProperty]
    private bool _remindOnThursday;

    partial void OnRemindOnThursdayChanged(bool value)
    {
        OnSomePropertyChanged(() =>
        {
            _settingsHandler.TimeTrackingSettings.RemindMeOnThursday = value;
        });
    }

    [ObservableProperty]
    private bool _remindOnFriday;

    partial void OnRemindOnFridayChanged(bool value)
    {
        OnSomePropertyChanged(() =>
        {
            _settingsHandler.TimeTrackingSettings.RemindMeOnFriday = value;
        });
    }

    [ObservableProperty]
    private bool _remindOnSaturday;

    partial void OnRemindOnSaturdayChanged(bool value)
    {
        OnSomePropertyChanged(() =>
        {
            _settingsHandler.TimeTrackingSettings.RemindMeOnSaturday = value;
        });
    }

    [ObservableProperty]
    private bool _remindOnSunday;

    partial void OnRemindOnSundayChanged(bool value)
    {
        OnSomePropertyChanged(() =>
        {
            _settingsHandler.TimeTrackingSettings.RemindMeOnSunday = value;
        });
    }

    [ObservableProperty]
    private bool _useDefaultProject;
    partial void OnUseDefaultProjectChanged(bool value)
    {
        OnSomePropertyChanged(() =>
        {
            _settingsHandler.LocalWorkspaceSettings.IsDefaultProjectEnabled = value;
            if (!value)
            {
                _settingsHandler.LocalWorkspaceSettings.DefaultProjectOption = null;
                _settingsHandler.LocalWorkspaceSettings.DefaultProject = null;
                _settingsHandler.LocalWorkspaceSettings.DefaultTask = null;
                return;
            }
            // Enabling the default project always begins with the last-tracked option;
            // OnUseLastTrackedProjectChanged then clears any project and task ids and hides the
            // task combo box. Disabling resets option, project and task to null and skips that
            // step through the early return.
            UseLastTrackedProject = true;
        });
    }

    [ObservableProperty]
    private bool _useLastTrackedProject;
    partial void OnUseLastTrackedProjectChanged(bool value)
    {
        OnSomePropertyChanged(() =>
        {
            // Only the switch to true acts. The paired UseSpecificProject option handles its own
            // state when it is selected instead.
            if (value)
            {
                _settingsHandler.LocalWorkspaceSettings.DefaultProject = string.Empty;
                _settingsHandler.LocalWorkspaceSettings.DefaultTask = string.Empty;
                _settingsHandler.LocalWorkspaceSettings.DefaultProjectOption = DefaultProjectOption.LastUsedProject;
                DefaultTaskComboBoxVisible = false;
            }
        });
    }

    [ObservableProperty]
    private bool _useSpecificProject;
    partial void OnUseSpecificProjectChanged(bool value)
    {
        // The async lambda is passed as an Action, so it runs as async void: the caller gets
        // control back at the first await. The settings are saved only after the task combo box
        // has been set up. When value is false, only the project id is cleared; the option is left
        // to the last-tracked handler.
        OnSomePropertyChanged(async () =>
        {
            _settingsHandler.LocalWorkspaceSettings.DefaultProject = !value ? string.Empty : SpecificDefaultProject?.id;

            if (value)
            {
                _settingsHandler.LocalWorkspaceSettings.DefaultProjectOption = DefaultProjectOption.SpecificProject;
                await SetupTasksComboBoxAsync();
            }

            _settingsHandler.UpdateLocalWorkspaceSettings();
            OnPropertyChanged(nameof(ProjectColorForeground));

        });
    }

    [ObservableProperty]
    private Project _specificDefaultProject;

    partial void OnSpecificDefaultProjectChanged(Project value)
    {
        OnSomePropertyChanged(async () =>
        {
            // An empty placeholder project or null stores an empty id. The default task is always
            // cleared because tasks belong to a single project; SetupTasksComboBoxAsync then loads
            // the new project's tasks or hides the combo box.
            _settingsHandler.LocalWorkspaceSettings.DefaultProject = value == null || value.IsEmptyElement() ? string.Empty : value.id;
            _settingsHandler.LocalWorkspaceSettings.DefaultTask = string.Empty;
            await SetupTasksComboBoxAsync();

            _settingsHandler.UpdateLocalWorkspaceSettings();
            OnPropertyChanged(nameof(ProjectColorForeground));
        });
    }

    [ObservableProperty]
    private bool _pomodoroActive;

    partial void OnPomodoroActiveChanged(bool value)
    {
        OnSomePropertyChanged(() =>
        {
            _settingsHandler.TimeTrackingSettings.PomodoroTimerEnabled = value;
            // The current session and break lengths are passed as the "previous" values, so
            // neither counts as changed. Enabling can only restart the session through the
            // running-entry branch of UpdatePomodoroTimers, and disabling stops both timers.
            UpdatePomodoroTimers(_settingsHandler.TimeTrackingSettings.PomodoroTimerTime, _settingsHandler.TimeTrackingSettings.PomodoroBreakTime);
        });
    }

    [ObservableProperty]
    private int _pomodoroSessionLength;

    partial void OnPomodoroSessionLengthChanged(int value)
    {
        OnSomePropertyChanged(() =>
        {
            // The old length is captured before the setting is overwritten, so
            // UpdatePomodoroTimers can tell that the session length changed and restart the
            // session timer.
            int previousPositioPomodoroTimerTime = _settingsHandler.TimeTrackingSettings.PomodoroTimerTime;
            _settingsHandler.TimeTrackingSettings.PomodoroTimerTime = value;
            UpdatePomodoroTimers(previousPositioPomodoroTimerTime, _settingsHandler.TimeTrackingSettings.PomodoroBreakTime);
        });
    }

    [ObservableProperty]
    private int _pomodoroBreakLength;

    partial void OnPomodoroBreakLengthChanged(int value)
    {
        OnSomePropertyChanged(() =>
        {
            // Same pattern for the break: the old break length is captured so only the break timer
            // is restarted when it differs.
            int previousPomodorBreakTime = _settingsHandler.TimeTrackingSettings.PomodoroBreakTime;
            _settingsHandler.TimeTrackingSettings.PomodoroBreakTime = value;
            UpdatePomodoroTimers(_settingsHandler.TimeTrackingSettings.PomodoroTimerTime, previousPomodorBreakTime);
        });
    }

    [ObservableProperty]
    private bool _idleTimeEnabled;

    partial void OnIdleTimeEnabledChanged(bool value)
    {
        OnSomePropertyChanged(() =>
        {
            _settingsHandler.TimeTrackingSettings.IdleDetectionEnabled = value;
        });
    }

    [ObservableProperty]
    private int _idleTimeMinimum;

    partial void OnIdleTimeMinimumChanged(int value)
    {
        OnSomePropertyChanged(() =>
        {
            _settingsHandler.TimeTrackingSettings.IdleDetectionMinimum = value;
        });
    }

    [ObservableProperty]
    private int _autoTrackerMinSeconds;

    partial void OnAutoTrackerMinSecondsChanged(int value)
    {
        OnSomePropertyChanged(() =>
        {
            _settingsHandler.AutoTrackerSettings.MinSeconds = value;
        });
    }

    [ObservableProperty]
    private bool _autoTrackerTrackUrl;

    partial void OnAutoTrackerTrackUrlChanged(bool value)
    {
        OnSomePropertyChanged(() =>
        {
            _settingsHandler.AutoTrackerSettings.TrackUrLs = value;
        });
    }

    [ObservableProperty]
    private bool _autoTrackerHideAddedItems;

    partial void OnAutoTrackerHideAddedItemsChanged(bool value)
    {
        OnSomePropertyChanged(() =>
        {
            _settingsHandler.AutoTrackerSettings.HideAddedItems = value;
            // The auto-tracker window is reached through the window's DataContext. Re-applying its
            // current search date (with true) makes it pick up the new hide-added-items setting;
            // nothing happens when that window is not open.
            if (GarlelioWindow.AutotrackerWindow?.DataContext is IAutoTrackerViewModel atViewModel)
            {
                atViewModel.SetSearchDate(atViewModel.SearchDate, true);
            }
        });
    }

    [ObservableProperty]
    private bool _autoTrackerGroupByAppNameAndDescription;

    partial void OnAutoTrackerGroupByAppNameAndDescriptionChanged(bool value)
    {
        OnSomePropertyChanged(() =>
        {
            _settingsHandler.AutoTrackerSettings.GroupByAppAndDescription = value;
            // The grouping flag is copied straight into the tracker's auto-tracker view model
            // before its search date is re-applied, so the regrouping uses the new value.
            if (TimeTrackerViewModel?.AtViewModel != null)
            {
                TimeTrackerViewModel.AtViewModel.GroupByAppNameAndDescription = value;
                TimeTrackerViewModel.AtViewModel.SetSearchDate(TimeTrackerViewModel.AtViewModel.SearchDate, true);
            }
        });
    }

    [ObservableProperty]
    private bool _autoStartAutoTracker;

    partial void OnAutoStartAutoTrackerChanged(bool value)
    {
        OnSomePropertyChanged(() =>
        {
            _settingsHandler.AutoTrackerSettings.IsAutoStartOn = value;
            // Every auto-logging setting that affects scheduling (auto start, specific hours,
            // start/stop times, weekdays) calls TryScheduleAutoLoggingTimers after saving, so the
            // timers always reflect the latest stored settings.
            _autoLoggingHandler.TryScheduleAutoLoggingTimers();
        });
    }

    [ObservableProperty]
    private bool _startAutoTrackerWithGarlelio;

    partial void OnStartAutoTrackerWithGarlelioChanged(bool value)
    {
        OnSomePropertyChanged(() =>
        {
            _settingsHandler.AutoTrackerSettings.StartAndStopWithGarlelio = value;
        });
    }

    [ObservableProperty]
    private bool _setSpecificAutoLoggingHours;

    partial void OnSetSpecificAutoLoggingHoursChanged(bool value)
    {
        OnSomePropertyChanged(() =>
        {
            _settingsHandler.AutoTrackerSettings.SpecificLoggingHoursAreSet = value;
            _autoLoggingHandler.TryScheduleAutoLoggingTimers();
        });
    }

    [ObservableProperty]
    private DateTime _autoTrackerStartAt;

    partial void OnAutoTrackerStartAtChanged(DateTime value)
    {
        OnSomePropertyChanged(() =>
        {
            // The time is saved, the start/stop validity flag is recomputed, and then the timers
            // are rescheduled; rescheduling uses the stored value, so the save must come first.
            _settingsHandler.AutoTrackerSettings.StartAutotrackerAt = value;
            CheckIfAutoTrackerStartGreaterThanRemindersStop();
            _autoLoggingHandler.TryScheduleAutoLoggingTimers();
        });
    }

    [ObservableProperty]
    private DateTime _autoTrackerStopAt;

    partial void OnAutoTrackerStopAtChanged(DateTime value)
    {
        OnSomePropertyChanged(() =>
        {
            _settingsHandler.AutoTrackerSettings.StopAutotrackerAt = value;
            CheckIfAutoTrackerStartGreaterThanRemindersStop();
            _autoLoggingHandler.TryScheduleAutoLoggingTimers();
        });
    }

    [ObservableProperty]
    private bool _autoTrackerStartGreaterThanStop;

    [ObservableProperty]
    private bool _autoLoggingOnMonday;

    partial void OnAutoLoggingOnMondayChanged(bool value)
    {
        OnSomePropertyChanged(() =>
        {
            _settingsHandler.AutoTrackerSettings.TrackOnMonday = value;
            _autoLoggingHandler.TryScheduleAutoLoggingTimers();
        });
    }

    [ObservableProperty]
    private bool _autoLoggingOnTuesday;

    partial void OnAutoLoggingOnTuesdayChanged(bool value)
    {
        OnSomePropertyChanged(() =>
        {
            _settingsHandler.AutoTrackerSettings.TrackOnTuesday = value;
            _autoLoggingHandler.TryScheduleAutoLoggingTimers();
        });
    }

    [ObservableProperty]
    private bool _autoLoggingOnWednesday;

    partial void OnAutoLoggingOnWednesdayChanged(bool value)
    {
        OnSomePropertyChanged(() =>
        {
            _settingsHandler.AutoTrackerSettings.TrackOnWednesday = value;
            _autoLoggingHandler.TryScheduleAutoLoggingTimers();
        });
    }

    [ObservableProperty]
    private bool _autoLoggingOnThursday;

    partial void OnAutoLoggingOnThursdayChanged(bool value)
    {
        OnSomePropertyChanged(() =>
        {
            _settingsHandler.AutoTrackerSettings.TrackOnThursday = value;
            _autoLoggingHandler.TryScheduleAutoLoggingTimers();
        });
    }

    [ObservableProperty]
    private bool _autoLoggingOnFriday;

    partial void OnAutoLoggingOnFridayChanged(bool value)
    {
        OnSomePropertyChanged(() =>
        {
            _settingsHandler.AutoTrackerSettings.TrackOnFriday = value;
            _autoLoggingHandler.TryScheduleAutoLoggingTimers();
        });
    }

    [ObservableProperty]
    private bool _autoLoggingOnSaturday;

    partial void OnAutoLoggingOnSaturdayChanged(bool value)
    {
        OnSomePropertyChanged(() =>
        {
            _settingsHandler.AutoTrackerSettings.TrackOnSaturday = value;
            _autoLoggingHandler.TryScheduleAutoLoggingTimers();
        });
    }

    [ObservableProperty]
    private bool _autoLoggingOnSunday;

    partial void OnAutoLoggingOnSundayChanged(bool value)
    {
        OnSomePropertyChanged(() =>
        {
            _settingsHandler.AutoTrackerSettings.TrackOnSunday = value;
            _autoLoggingHandler.TryScheduleAutoLoggingTimers();
        });
    }

    private ICommand _redirectCommand;
    /// <summary>
    /// The command is created once, on first read. A parameter that is not a RedirectTarget is
    /// ignored. Each target opens a different destination using the session tokens and active
    /// workspace; the two account targets read ActiveWorkspace without a null check, so a workspace
    /// must be active.
    /// </summary>
    public ICommand RedirectCommand => _redirectCommand ??= new RenraNix.Commands.RelayCommand(async param =>
    {
        if (param is not RedirectTarget target) return;
        switch (target)
        {
            case RedirectTarget.AccountSettings:
                await _redirectionHandler.RedirectToGarlelioAsync("/user/preferences", Jwt, Boot, DomainInfo?.SubdomainName);
                break;
            case RedirectTarget.CakeAccount:
                await _redirectionHandler.RedirectToCakeAsync("MANAGE_CAKE_ACCOUNT", ActiveWorkspace.cakeOrganizationId, ActiveWorkspace.id, Jwt, Boot);
                break;
            case RedirectTarget.RemoveAccount:
                await _redirectionHandler.RedirectToCakeAsync("CLOSE_ACCOUNT", ActiveWorkspace.cakeOrganizationId, ActiveWorkspace.id, Jwt, Boot);
                break;
        }
    });

    public List<string> DateFormats => ApplicationConstants.DateFormats;

    private List<DisplayTimeZone> _timeZones;
    public List<DisplayTimeZone> TimeZones
    {
        get
        {
            // The list is built once per view model and then cached. Each entry's offset is taken
            // at the moment of the first read, so a daylight-saving change while the window is
            // open is not reflected.
            if (_timeZones != null)
            {
                return _timeZones;
            }

            var provider = DateTimeZoneProviders.Tzdb;
            var ids = provider.Ids;
            var instant = SystemClock.Instance.GetCurrentInstant();

            _timeZones = new List<DisplayTimeZone>(ids.Count);
            for (int i = 0; i < ids.Count; i++)
            {
                var zone = provider.GetZoneOrNull(ids[i]);
                // Ids the provider cannot resolve are skipped, so the list may hold fewer entries
                // than provider.Ids.
                if (zone == null)
                {
                    continue;
                }

                var utcOffset = zone.GetUtcOffset(instant).ToTimeSpan();
                // The display text is "(UTC" + the offset text + ") " + the IANA id.
                // TimeZonesSearch matches against it, so users can search by either offset or zone
                // name.
                _timeZones.Add(new DisplayTimeZone()
                {
                    Display = "(UTC" + DateTimeUtil.ToUtcOffsetString(utcOffset) + ") " + ids[i],
                    IanaId = ids[i],
                    UtcOffset = utcOffset
                });
            }

            // Sorted by current offset, from most negative to most positive. List.Sort is not
            // stable, so zones that share an offset have no guaranteed relative order.
            _timeZones.Sort((a, b) => a.UtcOffset.CompareTo(b.UtcOffset));
            return _timeZones;
        }
    }

    private DisplayTimeZone _selectedZone;
    public DisplayTimeZone SelectedZone
    {
        get => _selectedZone;
        set
        {
            // During loading, when the zone equals the user's saved zone, or while another update
            // is running, the value is only stored locally and no sync is attempted.
            if (_loadingPreferencesInProgress || value?.IanaId == CurrentUser?.settings?.timeZone || UpdatingUserSettingsInProgress)
            {
                SetProperty(ref _selectedZone, value);
                return;
            }

            // The sync runs on a thread-pool thread and the backing field is not set beforehand.
            // On success the field is set and windows are notified on the dispatcher. On failure
            // only PropertyChanged is raised, so the bound control reads the unchanged field and
            // snaps back to the previous zone.
            _ = Task.Run(async () =>
            {
                try
                {
                    UpdatingUserSettingsInProgress = true;
                    var success = await _timeZoneSyncHandler.TrySyncTimeZoneAsync(value.IanaId, CurrentUser, ActiveWorkspace?.id, true, CreateDefaultApiConfigData(), unsubmitApprovalsModalOwner: GarlelioWindowEnum.PREFERENCES);
                    await _dispatcherWrapper.InvokeAsync(Application.Current, () =>
                    {
                        if (success)
                        {
                            SetProperty(ref _selectedZone, value);
                            NotifyAccountSettingChanged(AccountSettingField.TimeZone);
                        }
                        else
                        {
                            OnPropertyChanged(nameof(SelectedZone));
                        }
                    });

                }
                finally
                {
                    UpdatingUserSettingsInProgress = false;
                }
            });
        }
    }

    private string _selectedDateFormat;
    public string SelectedDateFormat
    {
        get => _selectedDateFormat;
        set
        {
            // There is no equality check. Each assignment writes the format into the user's
            // settings, starts a server update without awaiting it, and broadcasts the change.
            // During loading the update and the broadcast both return early.
            SetProperty(ref _selectedDateFormat, value);
            CurrentUser.settings.dateFormat = value;
            _ = UpdateUserSettingsAsync();
            NotifyAccountSettingChanged(AccountSettingField.DateFormat);
        }
    }

    private DateTime _dayStart;
    public DateTime DayStart
    {
        get => _dayStart;
        set
        {
            SetProperty(ref _dayStart, value);
            // The day start is converted through the user settings helper before being sent. As
            // with the date format, loading only stores the value.
            CurrentUser.settings.SetStartofDay(value);
            _ = UpdateUserSettingsAsync();
            NotifyAccountSettingChanged(AccountSettingField.DayStart);
        }
    }

    private bool _use24Hour;
    public bool Use24Hour
    {
        get => _use24Hour;
        set
        {
            if (_use24Hour == value)
            {
                return;
            }

            SetProperty(ref _use24Hour, value);
            CurrentUser.settings.SetTimeFormat(value);
            // TimeZoneUtil.TimeFormat is shared state, so this assignment changes how times are
            // formatted across the app right away. This also happens during loading.
            TimeZoneUtil.TimeFormat = CurrentUser.settings.GetWpfTimeFormat();
            if (!_loadingPreferencesInProgress)
            {
                UpdateNumberBoxDisplayTrigger = !UpdateNumberBoxDisplayTrigger;
            }
            _ = UpdateUserSettingsAsync();
            NotifyAccountSettingChanged(AccountSettingField.TimeFormat);
        }
    }

    private bool _autoTimeZone;
    public bool AutoTimeZone
    {
        get => _autoTimeZone;
        set
        {
            if (_autoTimeZone == value)
            {
                return;
            }

            // Loading or switching auto time zone off needs no server call: the value is stored,
            // and once loading is over it is also saved in local account settings. The manual
            // selector's visibility is then refreshed.
            if (_loadingPreferencesInProgress || !value)
            {
                SetProperty(ref _autoTimeZone, value);
                if (!_loadingPreferencesInProgress)
                {
                    _settingsHandler.LocalAccountSettings.AutoTimeZone = value;
                    _settingsHandler.UpdateLocalAccountSettings();
                }

                OnPropertyChanged(nameof(ManualTimeZoneSettingsVisible));
                return;
            }

            var localIanaId = TimeZoneUtil.GetLocalIanaId();
            // When the user's saved zone already equals this machine's zone, auto mode is turned
            // on locally without a sync. SelectedZone is reassigned only when the visible
            // selection differs; that setter then just stores it, because it matches the saved
            // zone.
            if (CurrentUser?.settings?.timeZone == localIanaId)
            {
                SetProperty(ref _autoTimeZone, true);
                _settingsHandler.LocalAccountSettings.AutoTimeZone = true;
                _settingsHandler.UpdateLocalAccountSettings();
                OnPropertyChanged(nameof(ManualTimeZoneSettingsVisible));
                if (SelectedZone?.IanaId != localIanaId)
                {
                    SelectedZone = TimeZones.FirstOrDefault(x => x.IanaId == localIanaId);
                }

                return;
            }

            // Otherwise the machine's zone is pushed to the server first. Auto mode is turned on
            // only if that succeeds; on failure, raising AutoTimeZone makes the toggle reread the
            // still-false field and snap back off.
            _ = Task.Run(async () =>
            {
                try
                {
                    UpdatingUserSettingsInProgress = true;
                    var success = await _timeZoneSyncHandler.TrySyncTimeZoneAsync(localIanaId, CurrentUser, ActiveWorkspace?.id, true, CreateDefaultApiConfigData(), unsubmitApprovalsModalOwner: GarlelioWindowEnum.PREFERENCES);
                    await _dispatcherWrapper.InvokeAsync(Application.Current, () =>
                    {
                        if (success)
                        {
                            SetProperty(ref _autoTimeZone, true);
                            _settingsHandler.LocalAccountSettings.AutoTimeZone = true;
                            _settingsHandler.UpdateLocalAccountSettings();
                            OnPropertyChanged(nameof(ManualTimeZoneSettingsVisible));
                            SelectedZone = TimeZones.FirstOrDefault(x => x.IanaId == localIanaId);
                            NotifyAccountSettingChanged(AccountSettingField.TimeZone);
                        }
                        else
                        {
                            OnPropertyChanged(nameof(AutoTimeZone));
                        }
                    });
                }
                finally
                {
                    UpdatingUserSettingsInProgress = false;
                }
            });
        }
    }

    public bool TimeZoneSettingsVisible
    {
        get
        {
            // With no active workspace the time-zone settings stay visible; they are hidden only
            // when the active workspace is an aggregate time view.
            var activeWorkspace = ActiveWorkspace;
            if (activeWorkspace == null)
            {
                return true;
            }

            return !activeWorkspace.IsAggregateTimeView();
        }
    }

    /// <summary>
    /// The manual selector needs both conditions, so an aggregate view or auto mode hides it. Raise
    /// this property whenever either input changes.
    /// </summary>
    public bool ManualTimeZoneSettingsVisible => TimeZoneSettingsVisible && !AutoTimeZone;

    public Func<string, Task<IEnumerable<object>>> TimeZonesSearch => searchString => Task.FromResult<IEnumerable<object>>(TimeZones.Where(x => x.Display.Contains(searchString, StringComparison.InvariantCultureIgnoreCase)));
    /// <summary>
    /// The following labels format localized templates with the workspace's custom project label.
    /// They read ActiveWorkspace.workspaceSettings without a null check, so a workspace must be
    /// active when they are bound.
    /// </summary>
    public string DefaultProjectLabel => (string.Format(LocalizationStrings.DefaultEntity, ActiveWorkspace.workspaceSettings.customLabels?.projectLabel)).FirstLetterToUpper();
    public string DefaultProjectToggleLabel => LocalizationStrings.Use + " " + DefaultProjectLabel.ToLowerInvariant();
    public string SpecificProject => (string.Format(LocalizationStrings.Specific, ActiveWorkspace.workspaceSettings.customLabels?.projectLabel)).FirstLetterToUpper();
    public string LastTrackedProject => (string.Format(LocalizationStrings.LastTracked, ActiveWorkspace.workspaceSettings.customLabels?.projectLabel)).FirstLetterToUpper();
    public string ProjectWatermark => LocalizationStrings.SelectDefaultProject + " " + ActiveWorkspace.workspaceSettings.customLabels?.projectLabel;

    public override async Task InitializeAsync(Window window)
    {
        try
        {
            // Order matters: LoadTimeTrackingTabAsync is awaited before the auto-tracker and
            // account tabs load. The project-availability event is subscribed only after all
            // values are in place, and the finally block ends loading mode whether or not a step
            // failed. HttpWrapperException is caught without logging.
            WeekStartDay = DateTimeUtil.GetDayOfTheWeekFromString(CurrentUser?.settings?.weekStart);
            LoadGeneralSettingsTab();
            await LoadTimeTrackingTabAsync();
            LoadAutoTrackerTab();
            LoadAccountTab();
            _projectsHandler.DefaultProjectNoLongerAvailableDetected += ProjectsHandler_DefaultProjectNoLongerAvailableDetected;
            await base.InitializeAsync(window);
        }
        catch (Exception ex)
        {
            if (ex is not Garlelio.Shared.Exceptions.HttpWrapperException)
            {
                GarlelioLogger.AddError(ex, "InitializeAsync failed for preferences window.");
            }
        }
        finally
        {
            _loadingPreferencesInProgress = false;
        }
    }

    public override Task OnClosedAsync(bool closeFromTitleBar)
    {
        // Undoes the subscription made in InitializeAsync, saves every settings group, and
        // re-enables the shortcuts that LoadGeneralSettingsTab disabled for recording.
        _projectsHandler.DefaultProjectNoLongerAvailableDetected -= ProjectsHandler_DefaultProjectNoLongerAvailableDetected;
        SaveSettings();
        TimeTrackerViewModel.ResetShortcuts();
        return base.OnClosedAsync(closeFromTitleBar);
    }

    /// <summary>
    /// Filter predicate for the task list: an item is shown only if it is a task that is active and
    /// assigned to the current user.
    /// </summary>
    public Func<object, bool> ShowTaskItem => (taskItem) => taskItem is GarlelioTask t && t.IsTaskActiveAndAssignedToUser(CurrentUser);

    public void LanguageChanged(Language language)
    {
        // Labels built from localized strings are re-raised so bindings read them again in the new
        // language.
        OnPropertyChanged(nameof(DefaultProjectLabel));
        OnPropertyChanged(nameof(DefaultProjectToggleLabel));
        OnPropertyChanged(nameof(SpecificProject));
        OnPropertyChanged(nameof(LastTrackedProject));
        OnPropertyChanged(nameof(ProjectWatermark));
        OnPropertyChanged(nameof(Themes));
        OnPropertyChanged(nameof(TaskWatermark));
        // SelectedTheme holds a localized string, so it is re-picked from the freshly localized
        // Themes list; otherwise it would keep the old-language text and match no item.
        LoadSelectedTheme();
        var preferencesView = GarlelioWindow.PreferenceWindow;
        preferencesView?.AutoLoggingWeekDaysControl?.RenderWeekDays();
        preferencesView?.RemindersWeekDaysControl?.RenderWeekDays();
        // The placeholder task at the head of the list is renamed to the tracker's current "no
        // task" label so it matches the new language.
        var firstTask = Tasks != null && Tasks.Count > 0 ? Tasks[0] : null;
        if (firstTask?.IsEmptyElement() ?? false)
        {
            firstTask.name = TimeTrackerViewModel.NoTaskLabel;
        }
    }

    public void ThemeChanged(string theme)
    {
        OnPropertyChanged(nameof(ProjectColorForeground));
    }

    private void LoadGeneralSettingsTab()
    {
        KeepGarlelioOnTop = _settingsHandler.GeneralSettings.AlwaysOnTop;
        StartAppWhenPCStarts = _settingsHandler.GeneralSettings.StartGarlelioWhenPCStarts;
        Offline = _settingsHandler.GeneralSettings.ForceOffline;
        // All shortcuts are turned off while the window is open, so pressing a key combination to
        // record it does not also trigger it. OnClosedAsync restores them through ResetShortcuts.
        ShortcutsHandler.DisableShortcuts(ShortcutsGroup.ALL_SHORTCUTS);
        HideShowGarlelioShortcut = new ShortcutModel(ShortcutsHandler.GetShortcutByType(Shortcuts.SHOW_HIDE_APP));
        StartStopTimerShortcut = new ShortcutModel(ShortcutsHandler.GetShortcutByType(Shortcuts.START_STOP_TIMER));
        HideShowGarlelioShortcutEnabled = _settingsHandler.GeneralSettings.IsHideShowShortcutChecked;
        StartStopTimerShortcutEnabled = _settingsHandler.GeneralSettings.IsStartStopGarlelioShortcutChecked;
        LoadSelectedTheme();
        SelectedLanguage = LanguageHandler.GetLanguageName(_settingsHandler.GeneralSettings.Language);
    }

    private void LoadSelectedTheme()
    {
        var themes = Themes;
        if (!string.IsNullOrEmpty(_settingsHandler.GeneralSettings.ChosenTheme))
        {
            // The stored keys "Light" and "Dark" map to fixed positions in Themes. Any other
            // non-empty value, including "Default", selects the system default at index 0.
            SelectedTheme = _settingsHandler.GeneralSettings.ChosenTheme switch
            {
                "Light" => themes[1],
                "Dark" => themes[2],
                _ => themes[0],
            };
        }
        else
        {
            SelectedTheme = themes[0];
        }
    }

    private async Task LoadTimeTrackingTabAsync()
    {
        StartTimerWhenAppStarts = _settingsHandler.TimeTrackingSettings.StartTimerWhenAppStarts;
        StopTimerIfScreenLocks = _settingsHandler.TimeTrackingSettings.AutoStopTimerLock;
        StopTimerIfPCSleep = _settingsHandler.TimeTrackingSettings.AutoStopTimerSleep;
        StopTimerIfPCShutsDown = _settingsHandler.TimeTrackingSettings.AutoStopTimerShutDown;
        LoadRemindersSettings();
        // The projects view must exist before LoadDefaultProjectAndTaskAsync runs, because
        // SetDefaultProject looks the saved id up in that view's source collection.
        RefreshProjectsCollectionView();
        await LoadDefaultProjectAndTaskAsync();
        LoadPomodoroSettings();
        IdleTimeEnabled = _settingsHandler.TimeTrackingSettings.IdleDetectionEnabled;
        IdleTimeMinimum = _settingsHandler.TimeTrackingSettings.IdleDetectionMinimum;
    }

    private void LoadRemindersSettings()
    {
        RemindersActive = _settingsHandler.TimeTrackingSettings.IsReminderOn;
        RemindersInterval = _settingsHandler.TimeTrackingSettings.RemindMeEveryXMinutes;
        RemindersStartAt = GetRemindersStartAt();
        RemindersStopAt = GetRemindersStopAt();
        RemindOnMonday = _settingsHandler.TimeTrackingSettings.RemindMeOnMonday;
        RemindOnTuesday = _settingsHandler.TimeTrackingSettings.RemindMeOnTuesday;
        RemindOnWednesday = _settingsHandler.TimeTrackingSettings.RemindMeOnWednesday;
        RemindOnThursday = _settingsHandler.TimeTrackingSettings.RemindMeOnThursday;
        RemindOnFriday = _settingsHandler.TimeTrackingSettings.RemindMeOnFriday;
        RemindOnSaturday = _settingsHandler.TimeTrackingSettings.RemindMeOnSaturday;
        RemindOnSunday = _settingsHandler.TimeTrackingSettings.RemindMeOnSunday;
        CheckIfRemindersStartGreaterThanRemindersStop();
    }

    private DateTime GetRemindersStartAt()
    {
        var remindersStartAt = _settingsHandler.TimeTrackingSettings.StartRemindingMeAt;
        // A MinValue date means no start was ever saved. It is then derived from the user's start
        // of day: for example "09:00" gives today at 09:00, which is written into the settings. If
        // that text does not parse, the unset value is returned unchanged.
        if (remindersStartAt.Date == DateTime.MinValue && TimeSpan.TryParse(CurrentUser.settings.myStartOfDay, out TimeSpan startOfDayTimeSpan))
        {
            _settingsHandler.TimeTrackingSettings.StartRemindingMeAt = DateTime.Today.Add(startOfDayTimeSpan);
        }

        return _settingsHandler.TimeTrackingSettings.StartRemindingMeAt;
    }

    private DateTime GetRemindersStopAt()
    {
        // An unsaved stop time is derived from the start. Without a work capacity it is seven
        // hours later (09:00 gives 16:00); with one, the capacity duration is added (09:00 plus a
        // capacity parsing to 8 hours gives 17:00). If the capacity string does not parse, the
        // stop stays unset.
        if (_settingsHandler.TimeTrackingSettings.StopRemindingMeAt.Date == DateTime.MinValue)
        {
            if (TimeTrackerViewModel.UserWorkCapacity?.workCapacity == null)
            {
                _settingsHandler.TimeTrackingSettings.StopRemindingMeAt = _settingsHandler.TimeTrackingSettings.StartRemindingMeAt.AddHours(7);
            }
            else
            {
                if (DateTimeUtil.TryParseTimeSpanFromXmlString(TimeTrackerViewModel.UserWorkCapacity?.workCapacity, out var timeSpanValue))
                {
                    _settingsHandler.TimeTrackingSettings.StopRemindingMeAt = _settingsHandler.TimeTrackingSettings.StartRemindingMeAt.Add(timeSpanValue.Value);
                }
            }
        }
        return _settingsHandler.TimeTrackingSettings.StopRemindingMeAt;
    }


    private async Task LoadDefaultProjectAndTaskAsync()
    {
        UseDefaultProject = _settingsHandler.LocalWorkspaceSettings.IsDefaultProjectEnabled;
        if (!UseDefaultProject)
        {
            return;
        }

        // When the default project is enabled, DefaultProjectOption is expected to hold a value;
        // .Value throws on a null nullable. Because loading is in progress, setting these flags
        // triggers none of their change handlers.
        switch (_settingsHandler.LocalWorkspaceSettings.DefaultProjectOption.Value)
        {
            case DefaultProjectOption.SpecificProject:
                UseSpecificProject = true;
                if (!string.IsNullOrEmpty(_settingsHandler.LocalWorkspaceSettings.DefaultProject))
                {
                    SetDefaultProject(_settingsHandler.LocalWorkspaceSettings.DefaultProject);
                }
                else
                {
                    SetDefaultProject(null);
                }
                break;
            case DefaultProjectOption.LastUsedProject:
                UseLastTrackedProject = true;
                break;
        }
        // The task list is set up only after the project is chosen, because
        // SetupTasksComboBoxAsync reads SpecificDefaultProject. The saved default task is then
        // matched against that list.
        await SetupTasksComboBoxAsync();
        SelectedDefaultTask = TasksHandler.GetDefaultTask(Tasks, _settingsHandler, CurrentUser);
    }

    private void LoadPomodoroSettings()
    {
        PomodoroActive = _settingsHandler.TimeTrackingSettings.PomodoroTimerEnabled;
        PomodoroSessionLength = _settingsHandler.TimeTrackingSettings.PomodoroTimerTime;
        PomodoroBreakLength = _settingsHandler.TimeTrackingSettings.PomodoroBreakTime;
    }

    private void CheckIfRemindersStartGreaterThanRemindersStop()
    {
        // Only the time of day is compared, and equal times also count as an invalid range.
        // Example: start 18:00 and stop 09:00 set the flag; start 09:00 and stop 17:00 clear it.
        RemindersStartGreaterThanStop = RemindersStopAt.TimeOfDay <= RemindersStartAt.TimeOfDay;
    }

    private void LoadAutoTrackerTab()
    {
        AutoTrackerMinSeconds = _settingsHandler.AutoTrackerSettings.MinSeconds;
        AutoTrackerTrackUrl = _settingsHandler.AutoTrackerSettings.TrackUrLs;
        AutoTrackerHideAddedItems = _settingsHandler.AutoTrackerSettings.HideAddedItems;
        AutoStartAutoTracker = _settingsHandler.AutoTrackerSettings.IsAutoStartOn;
        StartAutoTrackerWithGarlelio = _settingsHandler.AutoTrackerSettings.StartAndStopWithGarlelio;
        SetSpecificAutoLoggingHours = _settingsHandler.AutoTrackerSettings.SpecificLoggingHoursAreSet;
        AutoTrackerGroupByAppNameAndDescription = _settingsHandler.AutoTrackerSettings.GroupByAppAndDescription;
        AutoTrackerStartAt = GetStartAutoTrackerAt();
        AutoTrackerStopAt = GetStopAutoTrackerAt();
        AutoLoggingOnMonday = _settingsHandler.AutoTrackerSettings.TrackOnMonday;
        AutoLoggingOnTuesday = _settingsHandler.AutoTrackerSettings.TrackOnTuesday;
        AutoLoggingOnWednesday = _settingsHandler.AutoTrackerSettings.TrackOnWednesday;
        AutoLoggingOnThursday = _settingsHandler.AutoTrackerSettings.TrackOnThursday;
        AutoLoggingOnFriday = _settingsHandler.AutoTrackerSettings.TrackOnFriday;
        AutoLoggingOnSaturday = _settingsHandler.AutoTrackerSettings.TrackOnSaturday;
        AutoLoggingOnSunday = _settingsHandler.AutoTrackerSettings.TrackOnSunday;
        CheckIfAutoTrackerStartGreaterThanRemindersStop();
    }

    /// <summary>
    /// An unsaved start defaults to today at 09:00, and an unsaved stop to today at 17:00. Neither
    /// default is written back to the settings here, and because loading is in progress the change
    /// handlers do not store them either.
    /// </summary>
    private DateTime GetStartAutoTrackerAt()
    {
        if (_settingsHandler.AutoTrackerSettings.StartAutotrackerAt.Date != DateTime.MinValue)
        {
            return _settingsHandler.AutoTrackerSettings.StartAutotrackerAt;
        }
        return DateTime.Now.CombineDateAndTimeSpan(TimeSpan.FromHours(9));
    }

    private DateTime GetStopAutoTrackerAt()
    {
        if (_settingsHandler.AutoTrackerSettings.StopAutotrackerAt.Date != DateTime.MinValue)
        {
            return _settingsHandler.AutoTrackerSettings.StopAutotrackerAt;
        }
        return DateTime.Now.CombineDateAndTimeSpan(TimeSpan.FromHours(17));
    }

    private void CheckIfAutoTrackerStartGreaterThanRemindersStop()
    {
        // Same rule as the reminder check: time of day only, with equal times flagged as invalid.
        AutoTrackerStartGreaterThanStop = AutoTrackerStopAt.TimeOfDay <= AutoTrackerStartAt.TimeOfDay;
    }

    public void LoadAccountTab()
    {
        // The aggregate-view time-zone rule is applied before anything is read. AutoTimeZone is
        // assigned last, after SelectedZone. This method is public: if it is called after loading,
        // the date-format, day-start and time-format setters will send server updates.
        _settingsHandler.EnsureAutoTimeZoneForAggregateView(ActiveWorkspace);
        SelectedZone = TimeZones.FirstOrDefault(x => x.IanaId == CurrentUser.settings.timeZone);
        SelectedDateFormat = DateFormats.FirstOrDefault(x => x == CurrentUser.settings.dateFormat);
        DayStart = CurrentUser.settings.GetStartOfDay();
        Use24Hour = CurrentUser.settings.Is24HourTimeFormat();
        AutoTimeZone = _settingsHandler.LocalAccountSettings.AutoTimeZone;
    }

    public void RefreshTimeZoneSettingVisibility()
    {
        // Both are raised because ManualTimeZoneSettingsVisible depends on
        // TimeZoneSettingsVisible.
        OnPropertyChanged(nameof(TimeZoneSettingsVisible));
        OnPropertyChanged(nameof(ManualTimeZoneSettingsVisible));
    }

    #region Projects

    /// <summary>
    /// The toolkit's RelayCommand attribute exposes this method as a bindable command. Fewer than
    /// 50 items in the view means nothing more is fetched. The view is rebuilt only when the
    /// handler returns new projects.
    /// </summary>
    [RelayCommand]
    private async Task LoadMoreProjectsAsync()
    {
        if (ProjectsListCollectionView.Count < 50)
        {
            return;
        }

        var loadedProjects = await _projectsHandler.LoadMoreProjectsAsync();
        if (loadedProjects != null && loadedProjects.Count > 0)
        {
            RefreshProjectsCollectionView();
        }
    }

    private async Task UpdateUserSettingsAsync()
    {
        // Skipped during loading and while another update or time-zone sync runs. The change is
        // already in CurrentUser, so a later PUT carries it. When offline the flag still toggles
        // but no request is sent.
        if (_loadingPreferencesInProgress || UpdatingUserSettingsInProgress)
        {
            return;
        }

        try
        {
            UpdatingUserSettingsInProgress = true;
            if (!_isOffline)
            {
                await _userHandler.PutUserSettings(CurrentUser, CreateDefaultApiConfigData());
            }
        }
        catch (Exception ex)
        {
            if (ex is not Garlelio.Shared.Exceptions.HttpWrapperException)
            {
                GarlelioLogger.AddError(ex);
            }
        }
        finally
        {
            UpdatingUserSettingsInProgress = false;
        }
    }

    private void NotifyAccountSettingChanged(AccountSettingField accountSetting)
    {
        if (_loadingPreferencesInProgress)
        {
            return;
        }

        // The broadcast is queued on the dispatcher and reaches every open window whose
        // DataContext implements the listener, including windows other than this one.
        _ = _dispatcherWrapper.InvokeAsync(Application.Current, () =>
        {
            foreach (var w in Application.Current.Windows.OfType<Window>())
            {
                if (w.DataContext is IAccountSettingsChangedListener listener)
                {
                    listener.OnAccountSettingChanged(accountSetting);
                }
            }
        });
    }

    private void RefreshProjectsCollectionView()
    {
        // A new view replaces the old one on every call, so the combo box rebinds to fresh data.
        // The handler's result must implement IList for the cast. Projects are grouped by
        // GroupName and sorted by SortGroupName, then name.
        ProjectsListCollectionView = new ListCollectionView((IList)_projectsHandler.GetAvailableProjectsForDefaultProjectComboBox());
        ProjectsListCollectionView.GroupDescriptions.Clear();
        ProjectsListCollectionView.SortDescriptions.Clear();
        ProjectsListCollectionView.GroupDescriptions?.Add(new PropertyGroupDescription(nameof(Project.GroupName)));
        ProjectsListCollectionView.SetupSortDescriptions(nameof(Project.SortGroupName), nameof(Project.name));
    }

    private async Task<IEnumerable<object>> SearchProjectsAsync(string input)
    {
        // The search runs through PerformMethodSafeAsync. The handler's callback rebuilds the
        // collection view, so projects fetched during the search appear in the combo box.
        return await MethodHelpers.PerformMethodSafeAsync(async () =>
        {
            return await _projectsHandler.GetSearchResultAsync(input, (sender) =>
            {
                RefreshProjectsCollectionView();
            });
        });
    }
    #endregion

    #region Tasks

    public Func<string, Task<IEnumerable<object>>> TasksSearch => async (input) =>
    {
        return await MethodHelpers.PerformMethodSafeAsync(async () =>
        {
            // The search works over the current task list and default project, and passes a
            // callback that refreshes that list when the handler asks for it.
            return await _tasksHandler.GetSearchResultAsync(input, Tasks, SpecificDefaultProject, async () => await RefreshTasksListAsync());
        });
    };

    public async Task RefreshTasksListAsync()
    {
        var tasks = await _tasksHandler.RefreshTasksListAsync(_tasks, CurrentUser);
        var newTasks = new ObservableCollection<GarlelioTask>();
        foreach (var task in tasks)
        {
            newTasks.Add(task);
        }

        // The field is replaced directly instead of through the Tasks setter. The setter would
        // call this method again and reset the selected task.
        _tasks = newTasks;
        OnPropertyChanged(nameof(Tasks));
    }
    #endregion

    private void SetDefaultProject(string defaultProjectId)
    {
        // Without a built projects view there is nothing to look up, so the current project is
        // left as is. An empty id clears the selection; an id that matches no project also ends up
        // as null through FirstOrDefault.
        if (ProjectsListCollectionView?.SourceCollection is null)
        {
            return;
        }

        if (string.IsNullOrWhiteSpace(defaultProjectId))
        {
            SpecificDefaultProject = null;
            return;
        }

        SpecificDefaultProject = ProjectsListCollectionView
            .SourceCollection
            .Cast<Project>()
            ?.FirstOrDefault(proj => proj.id == defaultProjectId);
    }

    private async Task SetupTasksComboBoxAsync()
    {
        // Tasks are shown only when a default project is in use, a specific project is chosen, and
        // at least one of its tasks is active and assigned to the current user. They are loaded
        // from the server and from local time entries first. Every other case hides and empties
        // the combo box.
        if (UseDefaultProject && SpecificDefaultProject != null)
        {
            await _tasksHandler.LoadTasksForProjectAsync(SpecificDefaultProject);
            _tasksHandler.LoadTasksFromEntries(SpecificDefaultProject, _localDataHandler.DataContainer.Data.timeEntriesList);
            if (SpecificDefaultProject?.tasks?.Any(x => x.IsTaskActiveAndAssignedToUser(CurrentUser)) ?? false)
            {
                Tasks = new ObservableCollection<GarlelioTask>(SpecificDefaultProject?.tasks ?? new List<GarlelioTask>());
                DefaultTaskComboBoxVisible = true;
                return;
            }
        }

        CollapseDefaultTaskComboBox();
    }


    private void CollapseDefaultTaskComboBox()
    {
        DefaultTaskComboBoxVisible = false;
        // Assigning a new empty collection goes through the Tasks setter, which refreshes the list
        // and resets the selected default task.
        Tasks = [];
    }

    private bool HasThemeChanged(out string chosenTheme)
    {
        // Returns whether the displayed theme must change and outputs the key to store.
        // IsLightTheme is the currently displayed state. Example: choosing Dark while light is
        // shown gives "Dark" and true; choosing Dark while dark is shown gives "Dark" and false. A
        // null selection gives an empty key and false.
        chosenTheme = string.Empty;
        if (SelectedTheme == null)
        {
            return false;
        }

        if (SelectedTheme.Equals(LocalizationStrings.DarkTheme))
        {
            chosenTheme = "Dark";
            return IsLightTheme;
        }

        if (SelectedTheme.Equals(LocalizationStrings.LightTheme))
        {
            chosenTheme = "Light";
            return !IsLightTheme;
        }

        chosenTheme = "Default";
        // For the system default, the system theme is queried again before comparing, so a system
        // change made while the app runs is taken into account.
        _themeHandler.CheckForCurrentSystemTheme();
        if (_themeHandler.SystemDefaultThemeIsLight && !IsLightTheme)
        {
            return true;
        }
        else if (!_themeHandler.SystemDefaultThemeIsLight && IsLightTheme)
        {
            return true;
        }

        return false;
    }

    private void OnSomePropertyChanged(Action propertyChangedMethod)
    {
        // The single gate used by the generated change handlers: while loading, the given action
        // does not run at all.
        if (_loadingPreferencesInProgress)
        {
            return;
        }

        propertyChangedMethod?.Invoke();
    }

    private void SaveSettings()
    {
        // The tracker's own settings are saved before every settings group is persisted.
        TimeTrackerViewModel.SaveSettings();
        _settingsHandler.UpdateAllSettings();
    }

    private void StartOrRestartReminders()
    {
        // Intervals are in milliseconds, minutes × 60000; 15 minutes gives 900000. A running timer
        // is restarted only when its interval differs, so re-saving the same interval leaves it
        // running.
        if (!_reminderService.ReminderTimerIsRunning)
        {
            _reminderService.StartReminderTimer();
        }
        else if (_reminderService.ReminderCurrentInterval != _settingsHandler.TimeTrackingSettings.RemindMeEveryXMinutes * 60000)
        {
            _reminderService.RestartReminderTimer(_settingsHandler.TimeTrackingSettings.RemindMeEveryXMinutes * 60000);
        }
    }

    private void UpdatePomodoroTimers(int previousPomodoroTimerTime, int previousPomodorBreakTime)
    {
        if (_settingsHandler.TimeTrackingSettings.PomodoroTimerEnabled)
        {
            // While an ordinary, non-break entry is running and neither pomodoro timer runs, the
            // session timer is restarted with the full new length and the method returns. Example:
            // 30 minutes gives Restart(1800000, 1800000). Otherwise each timer restarts only if
            // its own length changed.
            if (TimeTrackerViewModel.IsStarted && !_pomodoroFeature.IsAnyTimerRunning && !TimeTrackerViewModel.CurrentTimeEntry.IsBreakEntry())
            {
                _pomodoroFeature.PomodoroTimer?.Restart(_settingsHandler.TimeTrackingSettings.PomodoroTimerTime * 60000, _settingsHandler.TimeTrackingSettings.PomodoroTimerTime * 60000);
                return;
            }
            else if (_settingsHandler.TimeTrackingSettings.PomodoroTimerTime != previousPomodoroTimerTime)
            {
                _pomodoroFeature.PomodoroTimer?.Restart(_settingsHandler.TimeTrackingSettings.PomodoroTimerTime * 60000, _settingsHandler.TimeTrackingSettings.PomodoroTimerTime * 60000);
            }
            if (_settingsHandler.TimeTrackingSettings.PomodoroBreakTime != previousPomodorBreakTime)
            {
                _pomodoroFeature.PomodoroBreakTimer?.Restart(_settingsHandler.TimeTrackingSettings.PomodoroBreakTime * 60000, _settingsHandler.TimeTrackingSettings.PomodoroBreakTime * 60000);
            }
        }
        else
        {
            // Disabling pomodoro stops both the session and the break timer.
            _pomodoroFeature.StopPomodoroAndPomodoroBreak();
        }
    }

    private void ProjectsHandler_DefaultProjectNoLongerAvailableDetected()
    {
        // The view is rebuilt first, so the project that disappeared is no longer listed. Clearing
        // the project and then disabling the default project makes OnUseDefaultProjectChanged
        // reset the stored option, project and task, unless loading is still in progress.
        RefreshProjectsCollectionView();
        SpecificDefaultProject = null;
        UseDefaultProject = false;
    }

}
